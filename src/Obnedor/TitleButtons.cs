/*
 * Handles the title screen buttons, each of which opens its popup; the present button also hides
 * the new-present icon that Start shows from ShanghaiStatus.NewList. The inquiry button opens the
 * help page with the stored inquiry code. When communication is on and no code is stored yet, it
 * first fetches the code through CommunicationUtil. The fetched code is kept in CommonManager, so
 * later clicks skip the request.
 */
using System;
using UnityEngine;

namespace Obnedor
{
    /// <summary>
    /// タイトル画面のボタン
    /// </summary>
    public class TitleButtons : MonoBehaviour
    {
        [SerializeField]
        private GameObject newPresentIcon;
        [SerializeField]
        private GameObject helpArrow;
        [SerializeField]
        private GameObject debugToolButton;

#pragma warning disable
        void Start() {
            ShanghaiStatus shanghaiStatus = UserDataUtil.GetShanghaiStatus();
            newPresentIcon.SetActive(shanghaiStatus.NewList);
        }

        void OnClickInviteFriendButton()
        {
            PopupUtil.CreatePopup<InviteFriendPopup>();
        }

        /// <summary>
        /// 引き継ぎページを開く
        /// </summary>
        void OnClickHandOverButton()
        {
            PopupUtil.CreatePopup<HandOverPopup>();
        }

        public void OnClickPresentButton() {
            newPresentIcon.SetActive(false);
            PopupUtil.CreatePopup<PresentListPopup>();
        }

        void OnClickInquiryButton()
        {
            CommonManager commonManager = CommonManager.GetInstance();

            // With communication off, the help page opens at once, even if UserInquiryCode is
            // still null or empty.
            if (!Renvotor.DebugTool.IS_COMMUNICATION || !String.IsNullOrEmpty(commonManager.UserInquiryCode))
            {
                OpenWebPage.Help(commonManager.UserInquiryCode);
            }
            else
            {
                SendUserInquirycode();
            }
        }
#pragma warning restore

        void OnClickDebugToolButton()
        {
            PopupUtil.CreatePopup<DebugToolPopup>();
        }

        public void ShowHelpArrow()
        {
            helpArrow.SetActive(true);
        }

        void SendUserInquirycode()
        {
            Indicator.Show(null, null);
            CommunicationUtil.UserInquirycode((result) =>
            {
                try
                {
                    // An ArgumentException in this block shows the communication error popup,
                    // whose retry callback runs the whole request again, indicator included.
                    UserInquirycode userInquirycode = new UserInquirycode(result);
                    CommonManager commonManager = CommonManager.GetInstance();
                    commonManager.UserInquiryCode = userInquirycode.Code;

                    //お問い合わせ　ページを開く
                    OpenWebPage.Help(userInquirycode.Code);
                }
                catch (ArgumentException)
                {
                    PopupUtil.CommunicationError(result, true, () =>
                    {
                        SendUserInquirycode();
                    }, string.Empty);
                }
                // Reached after either branch, so the indicator shown before the request is
                // stopped whether parsing worked or not.
                Indicator.Stop();
            });
        }
    }
}
