/*
 * Runs the title screen. Start shows the version, waits for the fade-in, starts music and warns
 * about a pending hand-over. It also blocks touch when a new-present popup is due. FinishDirection
 * then chooses one follow-up: the first-run tutorial or push-help popup, the push-help popup when
 * its flag is set, or the new-present popup. Tapping the display continues a saved game through a
 * confirmation popup or opens stage select, loading asset bundles first when needed.
 */
using System;
using System.Collections;
using UnityEngine;
namespace Obnedor{
public class TitleSceneManager : SceneBase 
{
    [SerializeField]
    private TitleAnimationController titleAnimationController;
    [SerializeField]
    private TitleButtons titleButtons;
    [SerializeField]
    private UISprite titleLogoSprite;
    [SerializeField]
    private UILabel versionLabel;
    [SerializeField]
    private TouchBlocker touchBlocker;

    [SerializeField]
    private GameObject buttonViewAndroid;
    [SerializeField]
    private GameObject buttonViewIOS;

    private static Action ku;
    private IEnumerator Start()
    {
        versionLabel.text = string.Format("ver.{0}", ApplicationInfo.AppVersion);
        
        yield return StartCoroutine(this.FadeIn());
        
        PlayBGM();
        CheckHandovering();
        
        commonManager.FadeIn();
        
        ShanghaiStatus ss = UserDataUtil.GetShanghaiStatus();
        // The touch blocker stays on until the new-present popup is closed, which
        // OpenNewPresentPopup handles; FinishDirection turns it off when that popup does not
        // open.
        if (ss.NewList && !ss.IsHandOvering() && ObnedorTools.isSystemLanguageJapanese()) {
            touchBlocker.gameObject.SetActive(true);
        }
        commonManager.TouchEffectManager.EnableTouchEffect(true);
        titleLogoSprite.spriteName = "common_title_rogo_shanghai_jp";
        ShowButtonView();
    }

    // ボタン表示切替え
    private void ShowButtonView()
    {   
        buttonViewIOS.SetActive(true);
    }

    public void FinishDirection()
    {
        ShanghaiStatus ss = UserDataUtil.GetShanghaiStatus();
        var isFinisedTutorial = PlayerPrefsManager.IsFinishTutorial(PlayerPrefsManager.TutorialType.Title);
        var isPushHelp = PlayerPrefsManager.IsPushHelp();
        // First run: Japanese systems get the title tutorial and others get the push-help popup;
        // either way touch is released.
        if (!isFinisedTutorial) {
            if (ObnedorTools.isSystemLanguageJapanese()) {
                var tutorial = GetComponent<TutorialTitle>();
                tutorial.enabled = true;
            }
            else {
                OpenPushHelpPopup();
                titleButtons.ShowHelpArrow();
            }
            touchBlocker.gameObject.SetActive(false);
            return;
        }
        if (isPushHelp) {
            touchBlocker.gameObject.SetActive(false);
            OpenPushHelpPopup();
            titleButtons.ShowHelpArrow();
            // The flag is cleared, so push help shows only once.
            PlayerPrefsManager.SetPushHelpFlg(false);
        }
        else if (ss.NewList && !ss.IsHandOvering() && ObnedorTools.isSystemLanguageJapanese()) {
            OpenNewPresentPopup();
        }
    }

    private void PlayBGM()
    {
        BGMManager bgmManager = base.commonManager.GetOptionManager<BGMManager>();
        bgmManager.StartBGM (BGMManager.BGMType.Title, true, true);
    }
    
    public void CheckHandovering()
    {
        ShanghaiStatus ss = UserDataUtil.GetShanghaiStatus();
        if (ss.IsHandOvering()) {
            OpenHandOveringPopup();
        }
    }
    
    private void OpenHandOveringPopup()
    {
        HandOveringPopup popup = PopupUtil.CreatePopup<HandOveringPopup>();
        popup.HandOverCode = PlayerPrefsManager.GetExecuteHandoverCode();
    }

    private void OpenPushHelpPopup()
    {
        var popup = PopupUtil.CreatePopup<SimplePopup>();
        popup.Title = Localization.Get("popup_push_help_title");
        popup.Body = Localization.Get("popup_push_help_body");
        popup.SpacingY = 18;
    }

    private void OpenNewPresentPopup()
    {
        var popup = PopupUtil.CreatePopup<SimplePopup>();
        popup.Title = Localization.Get("popup_new_present_title");
        popup.Body = Localization.Get("popup_new_present_body");
        // Closing the popup opens the present list and only then releases the blocker set in
        // Start.
        popup.OnCloseFinish = () => {
            titleButtons.OnClickPresentButton();
            touchBlocker.gameObject.SetActive(false);
        };
    }
    
    private void OnClickDisplay()
    {
        DataManager dataManager = base.commonManager.GetOptionManager<DataManager>();
        // A non-null ContinueJson, which stage select clears on entry, leads to the restart
        // confirmation instead of a scene change.
        if (dataManager.ContinueJson != null) {
            PopupUtil.CreatePopup<ConfirmRestartGamePopup>();
        } 
        else {
            var commonManager = CommonManager.GetInstance();
            var manager = AssetBundleManager.Instance;
            if (manager.IsNeedLoad()) {
                SceneChange("LoadAssetBundle", true);
                // Records StageSelectVer2 under NextScene in nextSceneParm for the loading scene.
                commonManager.nextSceneParm.Add(NextSceneParamKey.NextScene, "StageSelectVer2");
            }
            else {
                SceneChange("StageSelectVer2", true);
            }
        }
    }

    private void OnClickExitButton()
    {
        OpenConfirmExitPopup();
    }
    
    private void OpenConfirmExitPopup()
    {
        var popup = PopupUtil.CreatePopup<SimpleTwoButtonPopup>();
        popup.Title = Localization.Get("popup_confirm_exit_title");
        popup.Body = Localization.Get("popup_confirm_exit_body");
        // Only the left button quits.
        popup.OnLeftButtonCloseFinish = () => Application.Quit();
    }
	}
}
