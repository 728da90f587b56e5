/*
 * Runs first-launch steps and the restoration of purchased stages. Boot shows an info popup and
 * then checks for an old save file; with one, it marks tutorials and help as done and offers to
 * take over the data, otherwise it runs the callback. StageRestore asks the server for purchased
 * stages and stores them as a stage count. If the old save reached further in the first area, it
 * then resends each missing stage one at a time and finally sends the summed experience and
 * crystal pieces.
 */
namespace Obnedor
{
    using System;
    using System.Collections.Generic;
    using System.Collections;
    using UnityEngine;

    public class FirstBoot : MonoBehaviour
    {
        /*=================================================
          private : variable
          =================================================*/
        private Action callback;

        /*=================================================
          public : method
          =================================================*/
        /// <summary>
        /// 初回起動処理をする
        /// data情報を引き継ぐか確認する
        /// </summary>
        /// <param name="callback">引き継ぐ場合と引き継がない場合の処理</param>
        public void Boot(Action callback)
        {
            this.callback = callback;

            OpenInfoPopup();
        }

        public void StageRestore(Action callback)
        {
            SendStageRestore(callback);
        }

        /*=================================================
          private : method
          =================================================*/

        private void UnlockStage(StageRestore stageRestore, Action callback)
        {
            DeviceConsole.Log("-SH-:LogoSceneManager::UnlockStage Result purchase stage : " + stageRestore.StageNo);
            // With StageNo 0 nothing is replayed: the indicator stops and the callback runs.
            if (stageRestore.StageNo == 0)
            {
                Indicator.Stop();
                if (callback != null) { callback(); }
                return;
            }

            ShanghaiStatus sh = UserDataUtil.GetShanghaiStatus();
            SaveData saveData = new SaveData();
            // Highest stage the old save file had reached.
            int maxCurrentStage = saveData.GetCurrentStage();
            DeviceConsole.Log("-SH-:LogoSceneManager::UnlockStage Old max unlock stage : " + maxCurrentStage);
            // 現在解放したマウスエリアの最大ステージが過去の解放したステージよりも小さいかチェックする
            if (sh.MaxArea <= 1 && sh.MaxStage < maxCurrentStage)
            {
                // Example: server max stage 10 and old-save stage 25 resend stages 11 through 25
                // inclusive.
                StartCoroutine(SendStageInfo(sh.MaxStage + 1, maxCurrentStage, callback));
            }
            else
            {
                Indicator.Stop();
                if (callback != null) { callback(); }
            }
        }

        private void OpenInfoPopup()
        {
            SimplePopup popup = PopupUtil.CreatePopup<SimplePopup>();
            popup.Title = Localization.Get("popup_info_title");
            popup.Body = Localization.Get("popup_info_body");
            popup.SpacingY = 14;
            // The save-file check runs only once the info popup has closed.
            popup.OnCloseFinish = () =>
            {
                DataManager dataManager = UserDataUtil.GetDataManager();
                if (dataManager.IsExistOldSaveFile())
                {
                    // Players with an old save are treated as having finished the tutorials and
                    // seen the help before they choose.
                    PlayerPrefsManager.SetAllFinishTutorial(true);
                    PlayerPrefsManager.SetPushHelpFlg(true);
                    OpenTakeoverGameDataPopup();
                }
                else
                {
                    if (callback != null) { callback(); }
                }
            };
        }

        /// <summary>
        /// 続きからプレイしてください表示ポップを表示
        /// </summary>
        private void OpenTakeoverGameDataPopup()
        {
            SimpleTwoButtonPopup popup = PopupUtil.CreatePopup<SimpleTwoButtonPopup>();
            popup.Title = Localization.Get("popup_hand_over_game_data_title");
            popup.Body = Localization.Get("popup_hand_over_game_data_body");
            popup.SpacingY = 20;
            // Left button takes over the data: the migration reports the max stage and the
            // crystals gained, and a nonzero count shows a popup before the callback.
            popup.OnLeftButtonCloseFinish = () =>
            {
                DataManager dataManager = UserDataUtil.GetDataManager();
                dataManager.ExistingMigrationData((int maxStage, int getCrystalCnt) => {
                    if (getCrystalCnt != 0)
                    {
                        OpenGetCrystalPopup(maxStage, getCrystalCnt);
                    }
                    else
                    {
                        if (callback != null) { callback(); }
                    }
                });
            };
            // Closing opens the confirmation popup, whose own close reopens this popup.
            popup.OnCloseFinish = () =>
            {
                OpenConfirmTakeoverGameDataPopup();
            };
        }

        private void OpenGetCrystalPopup(int stage, int getCrystalCnt)
        {
            SimplePopup popup = PopupUtil.CreatePopup<SimplePopup>();
            popup.Title = Localization.Get("popup_get_crystal_title");
            // The localized body is a format string that takes the stage and then the crystal
            // count.
            popup.Body = string.Format(Localization.Get("popup_get_crystal_body"), stage, getCrystalCnt);
            popup.OnCloseFinish = () =>
            {
                if (callback != null) { callback(); }
            };
        }

        private void OpenConfirmTakeoverGameDataPopup()
        {
            SimpleTwoButtonPopup popup = PopupUtil.CreatePopup<SimpleTwoButtonPopup>();
            popup.Title = Localization.Get("popup_confirm_hand_over_game_data_title");
            popup.Body = Localization.Get("popup_confirm_hand_over_game_data_body");
            popup.SpacingY = 20;
            popup.OnLeftButtonCloseFinish = () =>
            {
                DataManager dataManager = UserDataUtil.GetDataManager();
                // Confirming deletes the continue file before the crystal grant is sent.
                dataManager.DeleteContinueFile();
                SendAddCrystal();
            };
            popup.OnCloseFinish = () =>
            {
                OpenTakeoverGameDataPopup();
            };
        }

        private void OpenFinishStageRestorePopup(Action callback)
        {
            SimplePopup popup = PopupUtil.CreatePopup<SimplePopup>();
            popup.Title = Localization.Get("popup_info_title");
            popup.Body = Localization.Get("popup_finish_stage_restore_body");
            popup.SpacingY = 16;
            popup.OnCloseFinish = () =>
            {
                if (callback != null) { callback(); }
            };
        }

        private void SendAddCrystal()
        {
            Indicator.Show();
            ShanghaiStatus status = UserDataUtil.GetShanghaiStatus();
            // Sends the absolute new free-crystal total, the current count plus five, rather than
            // an amount to add.
            var param = new Dictionary<string, object> {
                { "crystal_free", status.CrystalCnt + 5 }
            };
            CommunicationUtil.MainStatus((MFRequestData result) =>
            {
                try
                {
                    MainStatus mainStatus = new MainStatus(result);
                    status.SetMainStatus(mainStatus);
                    if (callback != null) { callback(); }
                }
                catch (System.ArgumentException)
                {
                    // The retry reruns the whole method, so the status and the total are read
                    // again.
                    PopupUtil.CommunicationError(result, true, () =>
                    {
                        SendAddCrystal();
                    });
                }
                // Runs after either branch, so the indicator stops before or while the error popup
                // shows.
                Indicator.Stop();
            }, CommunicationUtil.CreateParam(param));
        }

        private void SendStageRestore(Action callback)
        {
            Indicator.Show();
            var param = new Dictionary<string, object> {
                { "stageno", UserDataUtil.GetPurchaseStageCount() }
            };
            CommunicationUtil.StageRestore((MFRequestData result) =>
            {
                try
                {
                    StageRestore stageRestore = new StageRestore(result);
                    int purchaseStage = 0;
                    if (stageRestore.StageNo > 0)
                    {
                        // Converts the restored value into a stage count: StageNo 2 gives 2 ×
                        // CONSTELLATION_STAGE_COUNT + EXTRA_MOUSE_AREA_STAGE_COUNT, and 0 stays 0.
                        purchaseStage = (Consts.CONSTELLATION_STAGE_COUNT * stageRestore.StageNo) + Consts.EXTRA_MOUSE_AREA_STAGE_COUNT;
                    }
                    PlayerPrefsManager.SetPurchaseStage(purchaseStage);
                    UnlockStage(stageRestore, callback);
                }
                catch (System.ArgumentException)
                {
                    PopupUtil.CommunicationError(result, true, () =>
                    {
                        SendStageRestore(callback);
                    });
                    // Stopped here only on error; on success UnlockStage or the later sends stop
                    // it.
                    Indicator.Stop();
                }
            }, "set", CommunicationUtil.CreateParam(param));
        }

        /// <summary>
        /// Coroutine that resends stages start through end of the first area in order, waiting for
        /// each reply before the next. addExp and addCrystalPiece add up across stages and are
        /// passed into a retry, so stages already sent are not counted twice.
        /// </summary>
        private IEnumerator SendStageInfo(int start, int end, Action callback, int addExp = 0, int addCrystalPiece = 0)
        {
            Indicator.Show();

            SaveData saveData = new SaveData();
            DataManager dataMng = UserDataUtil.GetDataManager();
            ShanghaiStatus ss = UserDataUtil.GetShanghaiStatus();

            // The stage data is switched to the first area for the lookups below, and is set back
            // to the current area after the loop.
            dataMng.SetStage(SELECTED_AREA.MOUSE);
            for (int i = start; i <= end; i++)
            {
                // StageDatas is zero-based, so stage i reads entry i − 1; a score of -1 or 0 is
                // sent as 1.
                int score = saveData.StageDatas[i - 1].score;
                if (score == -1 || score == 0) { score = 1; }

                // Set by the reply callback; the wait loop below checks them once per frame.
                bool isFinish = false;
                bool isError = false;
                var param = new Dictionary<string, object> {
                    { "area", 1 },
                    { "stage", i },
                    { "score", score },
                    { "freeplay", 0 }
                };
                CommunicationUtil.StageInfo((MFRequestData result) =>
                {
                    try
                    {
                        StageInfo status = new StageInfo(result);

                        StageDataColumn stageData = dataMng.StageData.StageList[i - 1];
                        // Experience and pieces come from the old save entry measured against the
                        // stage definition, and pieces count as a rise from no rank to the cleared
                        // rank.
                        addExp += UserDataUtil.CalcExp(saveData.StageDatas[i - 1], stageData);
                        int stageClearRank = UserDataUtil.CalcStageClearRank(saveData.StageDatas[i - 1], stageData);
                        addCrystalPiece += UserDataUtil.CalcGetCrystalPiece(STAGE_RANK.NON, (STAGE_RANK)stageClearRank);
                        isFinish = true; // 処理を終了する
                    }
                    catch (System.ArgumentException)
                    {
                        PopupUtil.CommunicationError(result, true, () =>
                        {
                            // The retry starts from the failed stage with the totals so far; i
                            // still holds that stage because this coroutine ends right after the
                            // error.
                            StartCoroutine(SendStageInfo(i, end, callback, addExp, addCrystalPiece));
                        });
                        Indicator.Stop();
                        isError = true; // the retry runs in a new coroutine
                    }
                }, "set", CommunicationUtil.CreateParam(param));

                while (!isFinish && !isError) yield return new WaitForSeconds(0f); // 通信完了待ち
                if (isError) yield break;
            }
            // 第二エリアが解放された場合
            // フラグを変更する
            if (end == 105) {
                PlayerPrefsManager.SetClearedArea(true);
            }
            dataMng.SetStage(ss.CurrentArea);
            SendMainStatus(addCrystalPiece, addExp, callback);
        }

        private void SendMainStatus(int addCrystalPiece, int addExp, Action callback)
        {
            Indicator.Show();
            ShanghaiStatus status = UserDataUtil.GetShanghaiStatus();

            DeviceConsole.Log("-SH-:ShopPopup.SendAddCrystal Add experience : " + addExp);
            DeviceConsole.Log("-SH-:ShopPopup.SendAddCrystal Get crystal piece : " + addCrystalPiece);

            var param = new Dictionary<string, object> {
                { "ex_point", status.LevelPoint + addExp },
                { "piece_crystal", status.CrystalPieceCnt + addCrystalPiece }
            };
            CommunicationUtil.MainStatus((MFRequestData result) =>
            {
                try
                {
                    MainStatus mainStatus = new MainStatus(result);
                    status.SetMainStatus(mainStatus);
                    // On success the restore-finished popup opens, and its close runs the
                    // callback.
                    OpenFinishStageRestorePopup(callback);
                }
                catch (System.ArgumentException)
                {
                    PopupUtil.CommunicationError(result, true, () =>
                    {
                        SendMainStatus(addCrystalPiece, addExp, callback);
                    });
                }
                Indicator.Stop();
            }, CommunicationUtil.CreateParam(param));
        }
    }
}
