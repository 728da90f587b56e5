/*
 * Shows a continuous-login bonus as soon as MainLoginBonus is assigned. One item view shows the
 * count held before the bonus, and the other shows that count plus the granted amount. The body
 * text is built from the consecutive days, the item name and the amount.
 */
using UnityEngine;

namespace Obnedor
{
    /// <summary>
    /// 継続ログインボーナスのポップアップ
    /// </summary>
    public class ContinueLoginBonusPopup : SimplePopup
    {
        /// <summary>
        /// 取得前のアイテムView
        /// </summary>
        [SerializeField]
        private LoginBonusItemView beforeItemView;

        /// <summary>
        /// 取得後のアイテムView
        /// </summary>
        [SerializeField]
        private LoginBonusItemView afterItemView;

        /// <summary>
        /// メインのAPIから返ってきたログインボーナス
        /// </summary>
        private MainLoginBonus mainLoginBonus;

        /// <summary>
        /// メインのAPIから返ってきたログインボーナスのプロパティ
        /// </summary>
        public MainLoginBonus MainLoginBonus
        {
            set
            {
                mainLoginBonus = value;
                UpdateView();
            }
            get
            {
                return mainLoginBonus;
            }
        }

        /// <summary>
        /// Viewの更新
        /// </summary>
        private void UpdateView()
        {
            int possessionCount = LoginBonusManager.GetBeforePossessionCount(MainLoginBonus.ContinueItem);
            beforeItemView.UpdateView(MainLoginBonus.ContinueItem, possessionCount, 0);
            // For example, 3 items held before and a ContinueItemNum of 2 show 3 in the first view
            // and 5 in the second.
            afterItemView.UpdateView(MainLoginBonus.ContinueItem, possessionCount + MainLoginBonus.ContinueItemNum, 0);
            // Arguments go to the localized format in this order: days, item name, amount.
            Body = string.Format(Localization.Get("popup_continue_login_bonus_body"),
                                    MainLoginBonus.ContinueDates,
                                    LoginBonusManager.GetItemName(MainLoginBonus.ContinueItem),
                                    MainLoginBonus.ContinueItemNum);
        }
    }
}
