/*
 * Asks whether to start the game again. The left button fetches stage info, using the stage number
 * in the continue data and the current area. It then moves to the Shanghai scene with the first
 * stage's data queued as a next-scene parameter. A close instead clears and saves the continue
 * data and goes to StageSelectVer2. GoToScene routes through the asset-bundle loading scene
 * whenever bundles still need loading.
 */
using System;
using System.Collections.Generic;

namespace Obnedor
{
    /// <summary>
    /// ゲームを始めからプレイするかどうかの確認ポップアップ
    /// </summary>
    public class ConfirmRestartGamePopup: SimpleTwoButtonPopup
    {
        /// <summary>
        /// ボタンが押されたかどうか
        /// </summary>
        private bool isPushButton = false;

        /// <summary>
        /// ボタンタップ時の演出開始
        /// </summary>
        public override void OnClickLeftButton()
        {
            // isPushButton is never cleared, so this button starts only one request. Retries after
            // an error call SendStageInfo directly.
            if (isPushButton)
            {
                return;
            }

            if (!Renvotor.DebugTool.IS_COMMUNICATION)
            {
                return;
            }

            isPushButton = true;
            SendStageInfo();
        }

        /// <summary>
        /// ポップアップを閉じる
        /// </summary>
        public override void OnClose()
        {
            DeleteRestartGameData();
            GoToScene("StageSelectVer2");
            base.OnClose();
        }

        /// <summary>
        /// シーンに遷移する
        /// </summary>
        /// <param name="sceneName">遷移先のシーン</param>
        private void GoToScene(string sceneName)
        {
            AssetBundleManager assetBundle = AssetBundleManager.Instance;
            SceneBase sceneBase = ObnedorTools.FindObject<SceneBase>();
            if (assetBundle.IsNeedLoad())
            {
                sceneBase.SceneChange("LoadAssetBundle", true);
                CommonManager manager = CommonManager.GetInstance();
                // The real destination is queued in nextSceneParm after the switch to the loading
                // scene is requested.
                manager.nextSceneParm.Add(NextSceneParamKey.NextScene, sceneName);
            }
            else
            {
                sceneBase.SceneChange(sceneName, true);
            }
        }

        /// <summary>
        /// 中断データ削除
        /// </summary>
        private void DeleteRestartGameData()
        {
            DataManager dataManager = UserDataUtil.GetDataManager();
            dataManager.ContinueJson = null;
            // Unlike clearing alone, this also writes the save data right after the clear.
            dataManager.WriteSaveData();
        }

        /// <summary>
        /// ステージ情報を取得する
        /// </summary>
        private void SendStageInfo()
        {
            ShanghaiStatus shanghaiStatus = UserDataUtil.GetShanghaiStatus();
            DataManager dataManager = UserDataUtil.GetDataManager();
            // This must run while ContinueJson still holds the data, because the stage number is
            // read from it.
            int stageIndex = ObnedorTools.ToInt(dataManager.ContinueJson["stage_num"]);
            // Adds 1 to the constellation index to form the area number sent to the API.
            int areaIndex = StageDataUtil.GetConstellationIndex(shanghaiStatus.CurrentArea) + 1;

            Dictionary<string, object> dic = new Dictionary<string, object>()
            {
                {"area", areaIndex},
                {"stage", stageIndex},
            };

            CommunicationUtil.StageInfo(result =>
            {
                try
                {
                    StageInfo info = new StageInfo(result);
                    CommonManager commonMgr = CommonManager.GetInstance();
                    // Only the first stage in the response is passed on to the Shanghai scene.
                    StageInfo.StageData stageData = info.StageDataList[0];
                    commonMgr.nextSceneParm.Add(NextSceneParamKey.StageData, stageData);
                    GoToScene("Shanghai");
                    base.OnClickLeftButton();
                }
                catch (ArgumentException)
                {
                    // Code "2000" still opens the Shanghai scene, but with no stage data queued.
                    // Any other code offers a retry of the same request.
                    if (result.responseCode != "2000")
                    {
                        PopupUtil.CommunicationError(result, true, () =>
                        {
                            SendStageInfo();
                        });
                    }
                    else
                    {
                        GoToScene("Shanghai");
                        base.OnClickLeftButton();
                    }
                }

                // Stops the indicator only if one is showing.
                if (Indicator.isShow())
                {
                    Indicator.Stop();
                }

            }, "get", CommunicationUtil.CreateParam(dic));
        }
    }
}
