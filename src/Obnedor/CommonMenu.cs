/*
 * Runs a popup menu that toggles background-music and sound-effect muting, opens a help page, and
 * closes itself. Start draws both toggle sprites from the mute flags held by the option managers
 * and switches touch effects out of manual mode. Each toggle click flips the flag and redraws from
 * the value the flip returns, so the sprite follows the flag. Closing shrinks the contents to zero
 * and destroys the menu once the tween ends. The help button first fetches an inquiry code over
 * the network when communication is on and no code is cached.
 */
using UnityEngine;

namespace Obnedor
{
    public class CommonMenu : MonoBehaviour
    {
        /// <summary>
        /// Method name sent by SendMessage to the scene's SceneBase object on exit; it has to match
        /// a method name on the receiver.
        /// </summary>
        private const string CLICK_EXIT_BUTTON_MESSAGE = "OnClickExitButton";
        [SerializeField]
        private UISprite bgmButtonSprite;
        [SerializeField]
        private UISprite seButtonSprite;
        [SerializeField]
        private GameObject contents;

        void Start()
        {
            UpdateView();
            CommonManager cmManager = CommonManager.GetInstance();
            TouchEffectManager manager = cmManager.TouchEffectManager;
            // Touch effects leave manual mode while the menu is open; Close switches them back
            // only in the Shanghai scene.
            manager.IsManual = false;
        }

        private void UpdateView()
        {
            CommonManager manager = CommonManager.GetInstance();
            BGMManager bgmManager = manager.GetOptionManager<BGMManager>();
            SEManager seManager = manager.GetOptionManager<SEManager>();
            // The sprites show the enabled state, which is the inverse of each mute flag: muteFlag
            // true selects the _off sprite.
            SetBgmButtonSprite(!bgmManager.muteFlag);
            SetSeButtonSprite(!seManager.muteFlag);
        }

        private void OnClickBGMButton()
        {
            bool isEnabled = ReverseBGM();
            SetBgmButtonSprite(isEnabled);
        }

        private void OnClickSEButton()
        {
            bool isEnabled = ReverseSE();
            SetSeButtonSprite(isEnabled);
        }

        private void OnClickHowToButton()
        {
            CommonManager manager = CommonManager.GetInstance();
            // The page opens at once when communication is off or a code is already cached;
            // otherwise the code is requested first and the request callback opens the page.
            if (!Renvotor.DebugTool.IS_COMMUNICATION || !string.IsNullOrEmpty(manager.UserInquiryCode))
            {
                OpenWebPage.Help(manager.UserInquiryCode);
                return;
            }
            SendUserInquirycode();
        }

        private void OnClickExitButton()
        {
            // The scene is notified before the close tween starts.
            SendClickExitButton();
            Close();
        }

        private void OnClickCloseButton()
        {
            Close();
        }

        private bool ReverseBGM()
        {
            CommonManager manager = CommonManager.GetInstance();
            BGMManager bgmManager = manager.GetOptionManager<BGMManager>();
            bgmManager.muteFlag = !bgmManager.muteFlag;
            // Returns the new enabled state: muteFlag false becomes true, and the method returns
            // false.
            return !bgmManager.muteFlag;
        }

        private bool ReverseSE()
        {
            CommonManager manager = CommonManager.GetInstance();
            SEManager seManager = manager.GetOptionManager<SEManager>();
            seManager.muteFlag = !seManager.muteFlag;
            return !seManager.muteFlag;
        }

        private void SetBgmButtonSprite(bool isEnabled)
        {
            bgmButtonSprite.spriteName = isEnabled ? "common_menu_bgm" : "common_menu_bgm_off";
        }

        private void SetSeButtonSprite(bool isEnabled)
        {
            seButtonSprite.spriteName = isEnabled ? "common_menu_se" : "common_menu_se_off";
        }

        private void SendClickExitButton()
        {
            SceneBase sceneManager = ObnedorTools.FindObject<SceneBase>();
            if (sceneManager != null)
            {
                sceneManager.SendMessage(CommonMenu.CLICK_EXIT_BUTTON_MESSAGE);
            }
        }

        private void Close()
        {
            // Shrinks contents to zero scale over 0.1 seconds; the GameObject is destroyed only
            // when the tween reports it has finished.
            TweenScale tweenScale = TweenScale.Begin(contents, 0.1f, Vector3.zero);
            EventDelegate.Add(tweenScale.onFinished, () =>
            {
                Destroy(gameObject);
            });

            SceneBase sceneManager = ObnedorTools.FindObject<SceneBase>();
            if (sceneManager is ShanghaiSceneManager)
            {
                PopupRoot popupRoot = CommonManager.GetInstance().popupRoot;
                // The menu is still a child of the popup root here, because destruction waits for
                // the tween, so a count of one means no other popup is open before manual touch
                // effects come back.
                if (popupRoot.transform.childCount == 1)
                {
                    CommonManager manager = CommonManager.GetInstance();
                    TouchEffectManager touchEffectManager = manager.TouchEffectManager;
                    touchEffectManager.IsManual = true;
                }
            }
        }

        private void SendUserInquirycode()
        {
            Indicator.Show();
            // The indicator shows while the request runs. A successful parse caches the code on
            // CommonManager so later help clicks skip the request. An ArgumentException from
            // parsing shows a communication-error popup whose callback retries the whole request.
            CommunicationUtil.UserInquirycode((MFRequestData result) =>
            {
                try
                {
                    UserInquirycode obj = new UserInquirycode(result);
                    CommonManager manager = CommonManager.GetInstance();
                    manager.UserInquiryCode = obj.Code;
                    OpenWebPage.Help(obj.Code);
                }
                catch (System.ArgumentException)
                {
                    PopupUtil.CommunicationError(result, true, () =>
                    {
                        SendUserInquirycode();
                    });
                    Indicator.Stop();
                }
                Indicator.Stop();
            });
        }
    }
}
