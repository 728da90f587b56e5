/*
 * Builds popups from Resources prefabs and fills the shared SimplePopup with localized error text.
 * CreatePopup derives the prefab path from the requested component type's name and parents the new
 * instance under CommonManager's popupRoot. Error and CommunicationError both create their popup
 * through CreatePopup. CommunicationError picks the title and body from the request's error type
 * and the resend flag, then attaches the close callback.
 */
using UnityEngine;

namespace Obnedor
{
    public sealed class PopupUtil
    {
        private const string POPUP_PREFAB_ROOT_PATH = "Prefabs/UI/Popup";

        public static T CreatePopup<T>() where T : Component
        {
            var commonManager = CommonManager.GetInstance();
            // The prefab must be named exactly like the component type; for example,
            // CreatePopup<SimplePopup>() loads "Prefabs/UI/Popup/SimplePopup".
            var path = string.Format("{0}/{1}", POPUP_PREFAB_ROOT_PATH, typeof(T).Name);
            return ObnedorTools.CreateFromResourcePrefabInParent<T>(path, commonManager.popupRoot.gameObject);
        }

        public static SimplePopup Error(bool isResend, System.Action onCloseFinish = null, string body = "")
        {
            // Passing null request data sends CommunicationError down its generic branch, where
            // isResend has no effect and body is shown as given under the "error" title.
            return CommunicationError(null, isResend, onCloseFinish, body);
        }

        public static SimplePopup CommunicationError(MFRequestData requestData, bool isResend, System.Action onCloseFinish = null, string body = "")
        {
            var popup = CreatePopup<SimplePopup>();

            if (requestData == null)
            {
                popup.Title = Localization.Get("error");
                popup.Body = body;
            }
            else
            {
                if (isResend)
                {
                    // The title chosen here is only a starting value, because the AppVersion and
                    // Maintenance cases below overwrite it.
                    popup.Title = Localization.Get("popup_communication_resend_title");
                }
                else
                {
                    popup.Title = Localization.Get("error");
                }

                switch (requestData.errorType)
                {
                    case MFRequestErrorType.Non:
                        // The third placeholder is added to the format string only when isResend
                        // is true. The body is therefore the error message, a blank line and the
                        // response code, followed by a blank line and the resend hint when
                        // resending.
                        popup.Body = string.Format("{0}\n\n{1}" + (isResend ? "\n\n{2}" : string.Empty),
                                                    requestData.errorMessage, requestData.responseCode.Code, isResend ? Localization.Get("popup_communication_resend_body") : string.Empty);
                        break;

                    case MFRequestErrorType.AppVersion:
                        popup.Title = Localization.Get("app_version");
                        popup.Body = CommunicationUtil.GetErrorMessage(requestData.errorType);
                        break;

                    case MFRequestErrorType.Maintenance:
                        popup.Title = Localization.Get("maintenance");
                        popup.Body = requestData.errorMessage;
                        break;

                    default:
                        // Other error types take their text from CommunicationUtil rather than
                        // from the server's errorMessage.
                        popup.Body = CommunicationUtil.GetErrorMessage(requestData.errorType);

                        if (isResend)
                        {
                            popup.Body += "\n\n" + Localization.Get("popup_communication_resend_body");
                        }

                        break;
                }
            }

            // Assigned after the body on every path, and a null onCloseFinish is passed through as
            // it is.
            popup.OnCloseFinish = onCloseFinish;

            return popup;
        }

        public static PopupRoot GetPopupRoot()
        {
            var commonManager = CommonManager.GetInstance();
            // Returns the PopupRoot component on the same popupRoot object that CreatePopup uses
            // as the parent for popups.
            return commonManager.popupRoot.GetComponent<PopupRoot>();
        }
    }
}
