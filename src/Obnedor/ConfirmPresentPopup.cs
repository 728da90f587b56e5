/*
 * Shows a present's subject as the title, and a body with the days left, the message, and the item
 * name with its quantity. Assigning Present only schedules both the store and the redraw for when
 * the popup finishes opening. Until then, the getter returns the earlier value.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace Obnedor
{
    /// <summary>
    /// プレゼント確認ポップアップクラス
    /// </summary>
    public class ConfirmPresentPopup : SimpleTwoButtonPopup
    {
        /// <summary>
        /// プレゼントのプロパティ
        /// </summary>
        public PresentList.PresentData Present
        {
            get
            {
                return present;
            }
            set
            {
                OnOpenFinish = () =>
                {
                    present = value;
                    UpdateView();
                };
            }
        }

        /// <summary>
        /// プレゼントについてのデータ
        /// </summary>
        private PresentList.PresentData present;


        /// <summary>
        /// UIを更新する
        /// </summary>
        private void UpdateView()
        {
            Title = Present.subject;
            Body = GetFormatBodyText();
        }

        /// <summary>
        /// 整形した本文を取得する
        /// </summary>
        /// <returns>整形後の本文</returns>
        private string GetFormatBodyText()
        {
            // With no end time, the body shows the "indefinite" text instead of a day count.
            string remainingDay = Localization.Get("indefinite");
            if (!string.IsNullOrEmpty(Present.endTime))
            {
                DateTime now = CommonManager.GetInstance().CurrentTimeManager.DateTime;
                // endTime must be exactly yyyyMMddHHmmss, or ParseExact throws a FormatException.
                // It is compared with the time manager's clock, not with the device clock.
                DateTime endTime = DateTime.ParseExact(Present.endTime, "yyyyMMddHHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                // The time left from the server's current time, rounded up; e.g. 2.1 days shows
                // as 3.
                TimeSpan span = endTime - now;
                remainingDay = string.Format(Localization.Get("remaining_day"), Mathf.Ceil((float)span.TotalDays));
            }
            // itemId is parsed as an int to look up the item name, so it must hold a decimal
            // number. The body reads "[ days ]", a blank line, the message, a blank line, then
            // "name × quantity".
            return string.Format("[ {0} ]\n\n{1}\n\n{2} × {3}",
                                remainingDay, 
                                Present.message,
                                PresentUtil.GetItemName(int.Parse(Present.itemId)),
                                Present.quantity);
        }
    }
}
