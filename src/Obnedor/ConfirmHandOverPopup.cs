/*
 * Confirms sending a data hand-over code. The code is written to the label when the popup finishes
 * opening, and the left button clears the continue data and registers the label text with the
 * hand-over API. A successful registration stores the returned main status and starts
 * SendStageInfo. SendStageInfo fetches stage info one area at a time, deletes local stage files
 * past the last area that returned data, and closes this popup into a completion popup. A plain
 * close returns to the hand-over popup instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace Obnedor
{
    /// <summary>
    /// 確認データ引継ぎ送信ポップアップ
    /// </summary>
    public class ConfirmHandOverPopup: SimpleTwoButtonPopup
    {
        /// <summary>
        /// データ引継ぎコードラベル
        /// </summary>
        [SerializeField]
        private UILabel handOverCodeLabel;

        /// <summary>
        /// データ引継ぎコードのプロパティ
        /// </summary>
        public string HandOverCode
        {
            set
            {
                // The label is filled only after opening finishes. A later assignment replaces the
                // pending callback and does not change the label at once.
                OnOpenFinish = () =>
                {
                    handOverCodeLabel.text = value;
                };
            }
        }

        /// <summary>
        /// 左ボタンを押したときに呼ばれる
        /// </summary>
        public override void OnClickLeftButton()
        {
            // While communication is turned off in the debug tool, the left button does nothing.
            if (!Renvotor.DebugTool.IS_COMMUNICATION)
            {
                return;
            }

            // The continue data is cleared before the request is sent, whether or not registration
            // then succeeds.
            DeleteContinueData();
            SendHandoverRegist();
        }

        /// <summary>
        /// ポップアップを閉じる
        /// </summary>
        public override void OnClose()
        {
            // This replaces any earlier close callback, so a plain close goes back to the
            // hand-over popup. SendStageInfo sets its own callback and calls the base close
            // instead of this method.
            OnCloseFinish = () =>
            {
                HandOverPopup popup = PopupUtil.CreatePopup<HandOverPopup>();
            };

            base.OnClose();
        }

        /// <summary>
        /// 中断データを削除する
        /// </summary>
        private void DeleteContinueData()
        {
            DataManager dataManager = UserDataUtil.GetDataManager();
            dataManager.ContinueJson = null;
        }

        /// <summary>
        /// データ引継ぎ登録APIを呼び出す
        /// </summary>
        private void SendHandoverRegist()
        {
            Indicator.Show(null, null);

            CommunicationUtil.HandoverRegist(handOverCodeLabel.text, result =>
            {
                try
                {
                    // An ArgumentException from building or storing the status is handled as a
                    // failed response below.
                    MainStatus mainStatus = new MainStatus(result);
                    ShanghaiStatus shanghaiStatus = UserDataUtil.GetShanghaiStatus();
                    shanghaiStatus.SetMainStatus(mainStatus);

                    StartCoroutine(SendStageInfo());
                }
                catch (ArgumentException)
                {
                    // Code "4141" shows the error without a retry. Any other code offers a retry
                    // that resends the current label text. On success, the indicator is left
                    // running until SendStageInfo stops it.
                    if (result.responseCode == "4141")
                    {
                        PopupUtil.CommunicationError(result, false);
                    }
                    else
                    {
                        PopupUtil.CommunicationError(result, true, () =>
                        {
                            SendHandoverRegist();
                        });
                    }

                    Indicator.Stop();
                }
            });
        }

        /// <summary>
        /// ステージ情報を取得する
        /// </summary>
        /// <returns>yield return</returns>
        private IEnumerator SendStageInfo()
        {
            yield return null; //これがないとIndicatorが表示されない

            DataManager dataMng = UserDataUtil.GetDataManager();

            // updateAreaCount counts the areas stored before a stop, and it is the start index for
            // deleting local files.
            int updateAreaCount = 0;
            bool isForceFinish = false;
            //エリア数分取得を行う。area=[1:12]
            for (int i = 1; i <= Consts.CHINESE_ZODIAC_COUNT; i++)
            {
                bool isFinish = false;
                bool isError = false;

                var dic = new Dictionary<string, object>() { { "area", i }, };

                // Each request is asynchronous, and the loop below waits on isFinish, so areas are
                // fetched strictly one after another.
                CommunicationUtil.StageInfo(result =>
                {
                    try
                    {
                        StageInfo info = new StageInfo(result);
                        DeviceConsole.Log("-SH-:ConfirmHandOverPopup::SendStageInfo() Success StageInfo.");
                        dataMng.UpdateStageInfo(info);
                        updateAreaCount++;
                    }
                    catch (ArgumentException)
                    {
                        // Any code except 2000 offers a retry that restarts the whole loop from
                        // area 1 in a new coroutine, and this one ends.
                        if (result.responseCode != "2000")
                        {
                            PopupUtil.CommunicationError(result, true, () =>
                            {
                                StartCoroutine(SendStageInfo());
                            });
                            Indicator.Stop();
                            isError = true;
                        }
                        else
                        {
                            //ステージ情報が１ステージもない場合は終了させる
                            isForceFinish = true;
                        }
                    }
                    isFinish = true;
                }, "get", CommunicationUtil.CreateParam(dic));

                while (!isFinish)
                {
                    // Yields every frame until the callback has set isFinish.
                    yield return new WaitForSeconds(0);
                }

                if (isError)
                {
                    // The retry offered in the callback starts a fresh coroutine from area 1, so
                    // this one just ends without closing the popup.
                    yield break;
                }

                if (isForceFinish)
                {
                    DeviceConsole.Log("-SH-:ConfirmHandOverPopup::SendStageInfo() Force finish.");
                    // Suppose areas 1 to 3 succeed and area 4 returns "2000". updateAreaCount is
                    // then 3, the local files from that point on are deleted, and the hand-over
                    // still completes.
                    DeleteLocalStageFiles(updateAreaCount);
                    break;
                }
            }

            // This runs after all areas succeed or after a "2000" stop. The error path has already
            // left through yield break.
            OnCloseFinish = () =>
            {
                OpenFinishHandOverPopup();
            };

            base.OnClose();
            Indicator.Stop();
        }

        /// <summary>
        /// ローカルに保存されているステージ情報ファイルを削除する
        /// </summary>
        /// <param name="start">開始エリア番号</param>
        private void DeleteLocalStageFiles(int start)
        {
            DataManager dataManager = UserDataUtil.GetDataManager();
            // Deletes the file for each flag 1 << i, with i running from start up to one below
            // CHINESE_ZODIAC_COUNT. For example, start 3 with a count of 12 gives the nine flags 8
            // through 2048.
            for (int i = start; i < Consts.CHINESE_ZODIAC_COUNT; i++)
            {
                SELECTED_AREA area = (SELECTED_AREA)(1 << i);
                dataManager.DeleteLocalStageFile(area);
            }
        }

        /// <summary>
        /// データ引継ぎ送信完了ポップアップを開く
        /// </summary>
        private void OpenFinishHandOverPopup()
        {
            SimplePopup popup = PopupUtil.CreatePopup<SimplePopup>();
            popup.Title = Localization.Get("popup_complete_hand_over_title");
            popup.Body = Localization.Get("popup_complete_hand_over_body");
        }
    }
}
