/*
 * Offers undo, retry, unlock, stage check and give-up choices for the running Shanghai scene.
 * Start sets a default close callback that opens a new DeadlockPopup. Each choice replaces
 * OnCloseFinish before closing, so its action runs after the close instead. Side popups opened
 * from here also open a DeadlockPopup when they close. Whether undo and retry use counts, stamina,
 * hearts or crystal pieces depends on UsePiece and the unlimited-retry state, and isPushButton
 * stops one choice from starting twice.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Obnedor
{
    /// <summary>
    /// デッドロック発生時に表示されるポップアップ
    /// </summary>
    public class DeadlockPopup : SimpleTwoButtonPopup
    {
        /// <summary>
        /// 戻るボタン
        /// </summary>
        [SerializeField]
        private MainGameOperationButton undoButton;

        /// <summary>
        /// りとらいボタン
        /// </summary>
        [SerializeField]
        private MainGameOperationButton retryButton;

        /// <summary>
        /// 無限化ボタンのアイコン
        /// </summary>
        [SerializeField]
        private UISprite unlockButtonSprite;

        /// <summary>
        /// クリスタルのかけらを使用しない場合のview
        /// </summary>
        [SerializeField]
        private GameObject viewJa;

        /// <summary>
        /// クリスタルのかけらを使用する場合のview
        /// </summary>
        [SerializeField]
        private GameObject viewUs;

        /// <summary>
        /// クリスタルのかけらを使用しない場合のスタミナview
        /// </summary>
        [SerializeField]
        private StaminaView staminaViewJa;

        /// <summary>
        /// クリスタルのかけらを使用する場合のスタミナview
        /// </summary>
        [SerializeField]
        private StaminaView staminaViewUs;

        /// <summary>
        /// クリスタルのかけら所持数View(かけら使用時専用)
        /// </summary>
        [SerializeField]
        private CrystalPieceView crystalPieceViewUs;

        /// <summary>
        /// 上海シーンのマネージャー参照
        /// </summary>
        private ShanghaiSceneManager shanghaiScene;

        /// <summary>
        /// ボタンが押されたかどうか
        /// </summary>
        private bool isPushButton = false;

        /// <summary>
        /// 開始時の処理
        /// </summary>
        protected override void Start()
        {
            // The scene reference must be found before UpdateView, which reads every value from
            // it.
            base.Start();
            shanghaiScene = ObnedorTools.FindObject<ShanghaiSceneManager>();
            UpdateView();

            // This is the default: any close whose handler does not set its own callback brings a
            // fresh deadlock popup back.
            OnCloseFinish = () =>
            {
                DeadlockPopup popup = PopupUtil.CreatePopup<DeadlockPopup>();
            };
        }

        /// <summary>
        /// アプリケーションのポーズ／再開時
        /// </summary>
        /// <param name="pause">true:ポーズ false:再開</param>
        private void OnApplicationPause(bool pause)
        {
            // On resume only, the main status is fetched again, and the view is redrawn once that
            // call reports back.
            if (!pause)
            {
                CommunicationUtil.CallGetMainStatus(() =>
                {
                    UpdateView();
                });
            }
        }

        /// <summary>
        /// ラベル更新
        /// </summary>
        private void UpdateView()
        {
            // Only the view that matches UsePiece is activated. The other view is left as it is.
            if (shanghaiScene.UsePiece)
            {
                viewUs.SetActive(true);
                staminaViewUs.UpdateView();
                ShanghaiStatus shanghaiStatus = UserDataUtil.GetShanghaiStatus();
                crystalPieceViewUs.CrystalPieceCount = shanghaiStatus.CrystalPieceCnt;
            }
            else
            {
                viewJa.SetActive(true);
                staminaViewJa.UpdateView();
            }

            // The undo and retry counts are copied from the scene on every redraw.
            undoButton.Count = shanghaiScene.UndoCount;
            retryButton.Count = shanghaiScene.StageRetryCnt;

            // Once retries are unlimited, the unlock button is grayed out and its collider is
            // disabled, so taps no longer reach it.
            if (shanghaiScene.IsInfiniteStageRetryCount())
            {
                //無限化済み
                DisableUnlockButton();
            }

            if (!CanUndo())
            {
                // The undo button is disabled by the same rule that blocks a tap in
                // OnClickUndoButton.
                undoButton.DisableButton();
            }

            shanghaiScene.UpdateButtonLabel();
        }

        /// <summary>
        /// 無限化ボタンを押せなくする
        /// </summary>
        private void DisableUnlockButton()
        {
            unlockButtonSprite.color = Consts.DISABLE_BUTTON_COLOR;
            unlockButtonSprite.collider.enabled = false;
        }

        /// <summary>
        /// りとらいボタンを押したときの処理
        /// </summary>
        private void OnClickRetryButton()
        {
            // SelectMenu is recorded before the guards, so FinishTradeCrystalPopup can later see
            // which button was tapped, even when this tap does nothing.
            shanghaiScene.SelectMenu = MainGameMenu.ButtonType.Retry;

            if (isPushButton)
            {
                return;
            }

            if (!CanRetry())
            {
                return;
            }

            isPushButton = true;

            // With limited retries, piece mode with a retry count of zero or less is handled by
            // NoCountProcess, where pieces pay. Every other case pays one heart through the
            // server. With unlimited retries, nothing is paid and the retry runs straight after
            // the close.
            if (!shanghaiScene.IsInfiniteStageRetryCount())
            {
                if (shanghaiScene.UsePiece)
                {
                    if (shanghaiScene.StageRetryCnt <= 0)
                    {
                        NoCountProcess();
                    }
                    else
                    {
                        SendHeartPayment();
                    }
                }
                else
                {
                    SendHeartPayment();
                }
            }
            else
            {
                OnCloseFinish = () =>
                {
                    OnRetry();
                };

                base.OnClose();
            }
        }

        /// <summary>
        /// 戻るボタンを押したときの処理
        /// </summary>
        private void OnClickUndoButton()
        {
            shanghaiScene.SelectMenu = MainGameMenu.ButtonType.Undo;

            if (isPushButton)
            {
                return;
            }

            if (!CanUndo())
            {
                return;
            }

            isPushButton = true;

            if (!shanghaiScene.IsInfiniteStageRetryCount())
            {
                //無限化アイテムを持っていない場合
                if (shanghaiScene.UsePiece)
                {
                    // In piece mode, an undo count of zero or less means crystal pieces pay for
                    // the undo.
                    if (shanghaiScene.UndoCount <= 0)
                    {
                        //かけら使用かつ戻る残り回数が0回の場合
                        bool isDisablePopup = PlayerPrefsManager.IsDisableUseCrystalPiecePopup();
                        if (isDisablePopup)
                        {
                            //確認ダイアログを表示しないの場合
                            ShanghaiStatus shanghaiStatus = UserDataUtil.GetShanghaiStatus();
                            // 8 pieces are enough for the undo to run straight after the close.
                            // With 7 pieces, the shortage popup opens instead and is handed the
                            // piece undo as its next-popup callback.
                            if (shanghaiStatus.CrystalPieceCnt >= 8)
                            {
                                //所持かけら数が8個以上ある場合、戻る
                                OnCloseFinish = () =>
                                {
                                    shanghaiScene.UseCrystalPieceUndo();
                                };
                            }
                            else
                            {
                                //所持かけら数が足りない場合、かけら不足ポップアップ（戻りバージョン）を開く
                                OnCloseFinish = () =>
                                {
                                    OpenShortageCrystalPiecePopup(() => shanghaiScene.UseCrystalPieceUndo());
                                };
                            }
                        }
                        else
                        {
                            //確認ダイアログを表示するの場合
                            OnCloseFinish = () =>
                            {
                                OpenUseCrystalPiecePopup(MainGameMenu.ButtonType.Undo);
                            };
                        }

                        base.OnClose();
                    }
                    else
                    {
                        // Undo counts remain, so the undo runs after the close without spending
                        // pieces.
                        OnCloseFinish = () =>
                        {
                            OnUndo();
                        };
                        base.OnClose();
                    }
                }
                else
                {
                    OnCloseFinish = () =>
                    {
                        OnUndo();
                    };
                    base.OnClose();
                }
            }
            else
            {
                OnCloseFinish = () =>
                {
                    OnUndo();
                };
                base.OnClose();
            }
        }

        /// <summary>
        /// 確認ボタンを押したときの処理
        /// </summary>
        private void OnClickConfirmStageButton()
        {
            // The default reopen callback is replaced by the scene's ReView.
            OnCloseFinish = () =>
            {
                shanghaiScene.ReView(); 
            };
            OnClose();
        }

        /// <summary>
        /// 無限化ボタンを押したときの処理
        /// </summary>
        private void OnClickUnlockButton()
        {
            shanghaiScene.SelectMenu = MainGameMenu.ButtonType.Unlock;

            //無限化アイテムを持っている時は表示不可
            if (shanghaiScene.IsInfiniteStageRetryCount())
            {
                return;
            }

            // Reached only while retries are still limited, and the popup closes into the
            // unlimited-item popup.
            OnCloseFinish = () =>
            {
                UnlimitedItemPopup popup = PopupUtil.CreatePopup<UnlimitedItemPopup>();
            };
            OnClose();
        }

        /// <summary>
        /// あきらめるボタンを押したときの処理
        /// </summary>
        private void OnClickGiveUpButton()
        {
            // The give-up popup opens after this one closes, and it opens a DeadlockPopup again
            // when it closes.
            OnCloseFinish = () =>
            {
                OpenGiveUpPopup();
            };
            OnClose();
        }

        /// <summary>
        /// 戻る処理
        /// </summary>
        private void OnUndo()
        {
            shanghaiScene.UndoLastMinuteGetHaiBGM();
        }

        /// <summary>
        /// りとらい処理
        /// </summary>
        private void OnRetry()
        {
            shanghaiScene.RetrySame();
        }

        /// <summary>
        /// 戻ることができるかどうか
        /// </summary>
        /// <returns>戻ることができるかどうか true：戻ることができる</returns>
        private bool CanUndo()
        {
            // An undo needs a stored move. Outside piece mode it also needs a count above zero. In
            // piece mode a count of zero is still allowed, because the undo handler then pays with
            // pieces.
            if (!shanghaiScene.IsExistUndoBuffer)
            {
                return false;
            }
            if (!shanghaiScene.UsePiece && shanghaiScene.UndoCount <= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// やり直すことができるかどうか
        /// </summary>
        /// <returns>やり直すことができるかどうか true:やり直すことができる</returns>
        private bool CanRetry()
        {
            // A retry normally needs 1 stamina. Piece mode with no retries left, and unlimited
            // retries, both waive that need. Outside piece mode, too few stage retries closes this
            // popup into the unlimited-item popup and returns false.
            bool canRetry = UserDataUtil.IsSufficientStamina(1);
            if (shanghaiScene.UsePiece)
            {
                if (shanghaiScene.StageRetryCnt <= 0)
                {
                    canRetry = true;
                }
            }
            else if (!shanghaiScene.IsSufficientStageRetryCount(1))
            {
                OnCloseFinish = () =>
                {
                    UnlimitedItemPopup popup = PopupUtil.CreatePopup<UnlimitedItemPopup>();
                };
                OnClose();
                return false;
            }
            if (shanghaiScene.IsInfiniteStageRetryCount())
            {
                canRetry = true;
            }

            // A failed stamina check also closes this popup, into the stamina-shortage popup.
            // Callers get false after the close has already been scheduled, and isPushButton is
            // left unset.
            if (!canRetry)
            {
                OnCloseFinish = () =>
                {
                    OpenShortageStaminaPopup();
                };
                OnClose();
                return false;
            }

            return true;
        }

        /// <summary>
        /// 無限化時の操作ボタンのアニメーションを再生する
        /// </summary>
        public void PlayInfiniteOperationsAnimation()
        {
            undoButton.PlayAnimation();
            retryButton.PlayAnimation();
        }

        /// <summary>
        /// やり直し残り回数がゼロの時の処理
        /// </summary>
        private void NoCountProcess()
        {
            bool isDisablePopup = PlayerPrefsManager.IsDisableUseCrystalPiecePopup();
            if (isDisablePopup)
            {
                //確認ダイアログを表示しないの場合
                ShanghaiStatus shanghaiStatus = UserDataUtil.GetShanghaiStatus();
                // Retry with pieces needs a retry's cost when the confirmation is turned off.
                if (shanghaiStatus.CrystalPieceCnt >= Consts.NEED_RETRY_CRYSTAL_PIECE)
                {
                    //所持かけら数が30個以上ある場合はやり直し確認ポップアップを開く
                    OnCloseFinish = () =>
                    {
                        OpenRetryUseCrystalPiecePopup();
                    };
                }
                else
                {
                    //所持かけら数が足りない場合は、かけら不足ポップアップ（やり直しバージョン）を開く
                    OnCloseFinish = () =>
                    {
                        OpenShortageCrystalPiecePopup(() => shanghaiScene.UseCrystalPieceRetry());
                    };
                }
            }
            else
            {
                //確認ダイアログを表示するの場合
                OnCloseFinish = () =>
                {
                    OpenUseCrystalPiecePopup(MainGameMenu.ButtonType.Retry);
                };
            }

            // Every branch above has set its own callback, so the chosen follow-up popup opens
            // after this close.
            base.OnClose();
        }

        /// <summary>
        /// かけら使用のポップアップを開く
        /// </summary>
        private void OpenRetryUseCrystalPiecePopup()
        {
            // The left-button close spends pieces on the retry. The normal close callback brings a
            // DeadlockPopup back.
            RetryPopup popup = PopupUtil.CreatePopup<RetryPopup>();

            popup.OnLeftButtonCloseFinish = () =>
            {
                shanghaiScene.UseCrystalPieceRetry();
            };

            popup.OnCloseFinish = () =>
            {
                PopupUtil.CreatePopup<DeadlockPopup>();
            };
        }

        /// <summary>
        /// 戻る、やり直し確認ポップアップを開く
        /// </summary>
        /// <param name="type">どちらのボタンで開いているか</param>
        private void OpenUseCrystalPiecePopup(MainGameMenu.ButtonType type)
        {
            UseCrystalPiecePopup popup = PopupUtil.CreatePopup<UseCrystalPiecePopup>();
            // Tells the confirmation popup which button opened it, undo or retry.
            popup.ButtonType = type;

            popup.OnCloseFinish = () =>
            {
                PopupUtil.CreatePopup<DeadlockPopup>();
            };
        }

        /// <summary>
        /// かけら不足のポップアップを開く
        /// </summary>
        private void OpenShortageCrystalPiecePopup(Action onNextPopupCloseFinish)
        {
            ShortageCrystalPiecePopup popup = PopupUtil.CreatePopup<ShortageCrystalPiecePopup>();

            popup.OnCloseFinish = () =>
            {
                PopupUtil.CreatePopup<DeadlockPopup>();
            };

            // The given action is either the piece undo or the piece retry, and it is stored as
            // the shortage popup's next-popup close callback.
            popup.OnNextPopupCloseFinish = onNextPopupCloseFinish;
        }

        /// <summary>
        /// スタミナ不足ポップアップを開く
        /// </summary>
        private void OpenShortageStaminaPopup()
        {
            // The stamina shortage reuses RetryPopup and comes back to a DeadlockPopup when it
            // closes.
            RetryPopup popup = PopupUtil.CreatePopup<RetryPopup>();
            popup.OnCloseFinish = () =>
            {
                PopupUtil.CreatePopup<DeadlockPopup>();
            };
        }

        /// <summary>
        /// あきらめるポップアップを開く
        /// </summary>
        private void OpenGiveUpPopup()
        {
            GiveUpPopup popup = PopupUtil.CreatePopup<GiveUpPopup>();
            // The give-up popup receives the scene's boss stage count.
            popup.CurrentBossStageCount = shanghaiScene.BossStageCnt;
            popup.OnCloseFinish = () =>
            {
                PopupUtil.CreatePopup<DeadlockPopup>();
            };
        }

        /// <summary>
        /// ハート消費を送信する
        /// </summary>
        private void SendHeartPayment()
        {
            // The callback given to the indicator calls SendHeartPayment again with the same
            // request.
            Indicator.Show(null, () =>
            {
                SendHeartPayment();
            });

            ShanghaiStatus status = UserDataUtil.GetShanghaiStatus();

            // Exactly one heart is paid for each retry.
            var dic = new Dictionary<string, object>() 
            { 
                { "heart_payment", 1 },
            };

            CommunicationUtil.MainStatus(result =>
            {
                try
                {
                    MainStatus mainStatus = new MainStatus(result);
                    // On success, the new status is stored and the close callback becomes the
                    // retry, which replaces the reopen default.
                    status.SetMainStatus(mainStatus);

                    OnCloseFinish = () =>
                    {
                        OnRetry();
                    };
                    base.OnClose();
                }
                catch (ArgumentException)
                {
                    PopupUtil.CommunicationError(result, false);
                    // On failure, the error is shown without a retry, and isPushButton is cleared
                    // so the retry button can be tapped again.
                    isPushButton = false;
                }
                // The indicator stops on both the success and the failure path.
                Indicator.Stop();
            }, CommunicationUtil.CreateParam(dic));
        }
    }
}
