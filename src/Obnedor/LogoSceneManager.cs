/*
 * Runs the logo scene: it makes this object NGUI's fall-through target so its OnClick receives
 * taps, and applies localization. Unless the debug tool turns communication off, it then requests
 * MainStatus, stage info for each area and MainNews, in that order, before any logo plays.
 * FinishCommunication then runs the FirstBoot flow when the status has InitFlg set, and otherwise
 * marks every tutorial finished; both end in PlayAnimation. Taps do nothing until
 * isFinishCommunication is set; after that the first tap ends the logo and shows the trademark,
 * and the next changes to the Title scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Obnedor {
    /// <summary>
    /// ロゴ再生用シーケンス
    /// </summary>
    [RequireComponent (typeof(FirstBoot))]
    public class LogoSceneManager : SceneBase {
        [SerializeField] private UITweener logoTween = null;
        [SerializeField] private GameObject trademark = null;
        [SerializeField] private GameObject skipLabel = null;

        private bool isFinishLogoAnimation = false;
        private bool isFinishCommunication = false;

        private new void Start() {
            // 子オブジェクトのレイキャストを遮断
            UICamera.fallThrough = gameObject;
            this.commonManager.SetLocalize();
            // With communication off, every request is skipped and the logo starts at once.
            if (!Renvotor.DebugTool.IS_COMMUNICATION) {
                PlayAnimation(); 
                return;
            }
            
            this.SendMainStatus();
        }

        /// <summary>
        /// ロゴアニメーションを再生
        /// </summary>
        private void PlayAnimation() {
            skipLabel.SetActive(true);
            logoTween.enabled = true;
            // This flag, set here rather than when requests finish, is what lets OnClick act, and
            // it also covers the no-communication path.
            isFinishCommunication = true;
        }

        private void FinishCommunication() {
            Indicator.Stop();
            ShanghaiStatus status = UserDataUtil.GetShanghaiStatus();
            // On the InitFlg path, FirstBoot runs before the logo, and taps are held back until
            // its callback runs PlayAnimation.
            if (status.InitFlg) {
                FirstBoot first = GetComponent<FirstBoot>();
                first.Boot(() => { 
                    //　スマホ引き継ぎ初回起動時の処理
                    PlayAnimation(); });
            } else {
                PlayerPrefsManager.SetAllFinishTutorial(true);
                PlayAnimation();
            }
        }

        /// <summary>
        /// ロゴアニメーション終了
        /// </summary>
        public void OnFinishLogoAnimation() {
            this.isFinishLogoAnimation = true;
            // Destroying the logo object removes its tween; OnClick reaches this only while
            // isFinishLogoAnimation is still false.
            UnityEngine.Object.Destroy(logoTween.gameObject);
            trademark.SetActive(true);
        }
        
        /// <summary>
        /// カメラロゴアニメーション終了
        /// </summary>
        public void OnFinishTrademarkAnimation(){
            SceneChange("Title");
        }

        /// <summary>
        /// 通信・ロゴアニメーション終了しているときロゴアニメーション 
        /// </summary>
        private void OnClick() {
            if (!this.isFinishCommunication) { return; }
            if (this.isFinishLogoAnimation) {
                this.OnFinishTrademarkAnimation();
            } else {
                this.OnFinishLogoAnimation();
            }
        }

        /**
         * ----------------------------------------------------------
         * 通信関連
         * ----------------------------------------------------------
         */
        /// <summary>
        /// MainStatusをリクエスト
        /// </summary>
        private void SendMainStatus()
        {
            Indicator.Show(null, null, 120f);
            CommunicationUtil.MainStatus((result) =>
            {
                try
                {
                    // An ArgumentException from anything in this block is handled below as a
                    // communication failure.
                    MainStatus mainStatus = new MainStatus(result);
                    ShanghaiStatus status = UserDataUtil.GetShanghaiStatus();
                    status.SetMainStatus(mainStatus);
                    
                    // 有料解放したエリアデータの初期化
                    int stageIndex = PlayerPrefsManager.GetPurchaseStage();
                    // A stored purchase stage of -1 runs FirstBoot.StageRestore before the stage
                    // requests; any other value starts them at once, both as a coroutine covering
                    // MaxArea areas.
                    if (stageIndex == -1)
                    {
                        // 課金復元
                        FirstBoot first = GetComponent<FirstBoot>();
                        first.StageRestore(() => {
                            this.StartCoroutine(SendStageInfo(status.MaxArea));
                        });
                    }
                    else
                    {
                        this.StartCoroutine(SendStageInfo(status.MaxArea));
                    }
                }
                catch (System.ArgumentException)
                {
                    // An app-version error shows a popup whose action clears the OBB-load flag and
                    // opens the app update; any other error's popup action retries SendMainStatus
                    // from the start.
                    if (result.errorType == MFRequestErrorType.AppVersion) {
                        PopupUtil.CommunicationError(
                            result,
                            false,
                            () => {
                                PlayerPrefsManager.SetFinishOBBLoad(false);
                                OpenWebPage.UpdateApp();
                            },
                            string.Empty
                        );
                    } else {
                       PopupUtil.CommunicationError(
                           result,
                           true,
                           () => { SendMainStatus(); },
                           string.Empty
                        );
                    }
                    // The indicator is stopped here only on failure; on success it stays up
                    // through the stage and news requests until FinishCommunication stops it.
                    Indicator.Stop();

                }
            }, null);
        }

        /// <summary>
        /// StageInfoをリクエスト
        /// </summary>
        /// <returns>The stage info.</returns>
        IEnumerator SendStageInfo(int maxArea)
        {
            // Yielding once first makes the requests start on a later frame, outside the
            // MainStatus callback that started this coroutine.
            yield return null;
            Indicator.Show(null, null, 120f);
            
            if (maxArea == 0) {
                SendMainNews();
                yield break;
            }

            // Areas are numbered from 1 and requested one at a time: MaxArea 3 sends area 1, 2 and
            // 3, each only after the previous reply.
            for (int i = 0; i < maxArea; i++)
            {
                bool isFinish = false;
                bool isForceFinish = false;
                bool isError = false;
                Dictionary<string, object> param = new Dictionary<string, object>
                {
                    {"area", i+1}
                };
                
                CommunicationUtil.StageInfo((result) =>
                {
                    DataManager dm = UserDataUtil.GetDataManager();
                    try
                    {
                        StageInfo stageInfo = new StageInfo(result);
                        dm.UpdateStageInfo(stageInfo);
                    
                        // 購入済みのデータを探す
                        int index = 0;
                        // Counts purchased stages from the front of the list up to the first
                        // unpurchased one, so flags 1, 1, 0, 1 give 2; the saved value is
                        // overwritten per area, so the last area fetched decides it.
                        foreach(StageInfo.StageData stageData in stageInfo.StageDataList)
                        {
                            if (stageData.purchased == 1) { index++; } else { break; }
                        }
                        PlayerPrefsManager.SetPurchaseStage(index);
                        isFinish = true;
                    }
                    catch (System.ArgumentException)
                    {
                        // On a non-success response the popup retries from the first area in a
                        // new coroutine, and this one ends.
                        if (result.responseCode != "2000") {
                            PopupUtil.CommunicationError(result, true,
                                                         () => { this.StartCoroutine(this.SendStageInfo(maxArea)); },
                                                         string.Empty);
                            Indicator.Stop();
                            isError = true;
                        }
                        else
                        {
                            // ユーザーデータ引き継ぎ中に、クリア情報を引き継いだりするとこの現象が起きるみたい
                            dm.DeleteLocalStageFiles();
                            // Forcing a finish ends the area loop early, and news is still
                            // requested after it.
                            isForceFinish = true;
                            isFinish = true;
                        }
                    }
                }, "get", CommunicationUtil.CreateParam(param));

                // Polls about once a frame until the reply callback sets isFinish or isError.
                while (!isFinish && !isError) { yield return new WaitForSeconds(0); }
                if (isError) { yield break; }
                if (isForceFinish) { break; }
            }

            this.SendMainNews();
        }

        /// <summary>
        /// MainNewsをリクエスト
        /// </summary>
        private void SendMainNews()
        {
            Indicator.Show(null, null, 120f);
            CommunicationUtil.MainNews((result) =>
            {
                try
                {
                    // An ArgumentException here is ignored, leaving MainNews unset, and
                    // communication still finishes so the logo plays either way.
                    MainNews mainStatus = new MainNews(result);
                    DataManager dm = UserDataUtil.GetDataManager();
                    dm.MainNews = mainStatus;
                }
                catch (System.ArgumentException)
                {}

                this.FinishCommunication();
            });
        }
    }
}
