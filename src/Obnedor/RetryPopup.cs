/*
 * Retry popup for a stage, built on the two-button popup. Start reads the scene's retry count, the
 * player's stamina and their crystal pieces to pick one of three views, and UpdateView shows the
 * matching panel and the crystal count. The left button then does one of three things: it pays for
 * the retry on the server, spending stamina and first a crystal when stamina is short; it retries
 * through crystal pieces; or it opens the shop. isPushButton locks the left button from the first
 * click until a payment fails or the shop closes. Every frame, the stamina recovery time is
 * written to the label for the device language.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Renvotor;

using Obnedor;

namespace Obnedor
{
    public class RetryPopup : SimpleTwoButtonPopup
    {
        /// <summary>
        /// Chosen once in Start; ChangeView activates the matching panel.
        /// </summary>
        public enum ViewType
        {
            Normal,
            ShortageStamina,
            UseCrystalPiece
        }

        [SerializeField]
        private GameObject normalStatusView;

        [SerializeField]
        private GameObject shortageStaminaStatusView;

        [SerializeField]
        private GameObject useCrystalPieceView;

        [SerializeField]
        private CrystalView crystalView;

        [SerializeField]
        private UILabel normalBodyLabel;

        [SerializeField]
        private UILabel useCrystalPieceLabel;

        [SerializeField]
        private UILabel timeLabelJa;

        [SerializeField]
        private UILabel timeLabelUs;

        [SerializeField]
        private GameObject topLabelJa;

        [SerializeField]
        private GameObject topLabelUs;

        private CommonManager commonManager;
        private ViewType viewType;
        /// <summary>
        /// Copied from the scene in Start. Start, ChangeView and the unlock button compare it
        /// against Consts.INFINITE_STAGE_RETRY_COUNT.
        /// </summary>
        private int stageRetryCnt;
        /// <summary>
        /// Set at the end of every left click and cleared only by failed payments and by the shop
        /// closing, so after a successful payment the popup stays locked while it closes.
        /// </summary>
        private bool isPushButton;

        protected override void Start()
        {
            base.Start();

            commonManager = CommonManager.GetInstance();

            ShanghaiSceneManager scene = ObnedorTools.FindObject<ShanghaiSceneManager>();
            stageRetryCnt = scene.StageRetryCnt;

            // Once the popup has finished opening, the scene's touch blocker is turned off.
            OnOpenFinish = () =>
            {
                scene.EnableTouchBlocker(false);
            };

            if (UserDataUtil.IsSufficientStamina(1))
            {
                viewType = ViewType.Normal;
            }
            else
            {
                // The infinite retry count is handled on its own everywhere here. At that count the
                // normal view shows even without stamina, the left button retries without paying,
                // and the unlock button does nothing.
                if (stageRetryCnt == Consts.INFINITE_STAGE_RETRY_COUNT)
                {
                    viewType = ViewType.Normal;
                }
                else
                {
                    viewType = ViewType.ShortageStamina;
                }
            }
            if (scene.UsePiece == true)
            {
                ShanghaiStatus status = UserDataUtil.GetShanghaiStatus();

                // Needs both the PlayerPrefs flag and the pieces a retry costs, the cost shown in the
                // piece view's body text.
                bool isEnbleUseCrystalPiece = PlayerPrefsManager.IsDisableUseCrystalPiecePopup() && status.CrystalPieceCnt >= Consts.NEED_RETRY_CRYSTAL_PIECE;

                // The piece view replaces the stamina-based choice only when the scene's retry
                // count is used up; otherwise the view chosen above stands.
                if (scene.IsSufficientStageRetryCount(1) == false && isEnbleUseCrystalPiece == true)
                {
                    viewType = ViewType.UseCrystalPiece;
                }
                // When the scene is deadlocked, closing this popup opens the deadlock popup. The
                // UseCrystalPiece click and the unlock button each assign their own OnCloseFinish,
                // which replaces this one.
                if (PlayerPrefsManager.IsDisableUseCrystalPiecePopup() && scene.IsDeadlocked == true)
                {
                    OnCloseFinish = () =>
                    {
                        PopupUtil.CreatePopup<DeadlockPopup>();
                    };
                }
            }

            UpdateView();
        }

        /// <summary>
        /// Runs every frame so the recovery countdown stays current. The language is checked again
        /// each time, and only the label for that language is written.
        /// </summary>
        private void Update()
        {
            UILabel label = timeLabelJa;

            if (ObnedorTools.isSystemLanguageJapanese() == false)
            {
                label = timeLabelUs;
            }

            label.text = commonManager.RecoverStaminaTime;
        }

        /// <summary>
        /// On resume, once the main status has been fetched again, UpdateView redraws the panel and
        /// the crystal count; viewType itself is not chosen again.
        /// </summary>
        private void OnApplicationPause(bool pause)
        {
            if (pause == false)
            {
                CommunicationUtil.CallGetMainStatus(() =>
                {
                    UpdateView();
                });
            }
        }

        /// <summary>
        /// Activates the top label for the device language and the panel for viewType, then shows
        /// the crystal count from the stored status. Panels are only switched on here.
        /// </summary>
        private void UpdateView()
        {
            GameObject topLabel = topLabelJa;

            if (ObnedorTools.isSystemLanguageJapanese() == false)
            {
                topLabel = topLabelUs;
            }
            topLabel.SetActive(true);

            ChangeView();

            ShanghaiStatus status = UserDataUtil.GetShanghaiStatus();

            crystalView.CrystalCount = status.CrystalCnt;
        }

        private void ChangeView()
        {
            switch (viewType)
            {
                case ViewType.Normal:
                    normalStatusView.SetActive(true);
                    normalBodyLabel.text = Localization.Get("popup_retry_body_normal_0");
                    // At the infinite retry count the second line of the normal body is left out.
                    if (stageRetryCnt != Consts.INFINITE_STAGE_RETRY_COUNT)
                    {
                        normalBodyLabel.text += ("\n" + Localization.Get("popup_retry_body_normal_1"));
                    }
                    break;
                case ViewType.ShortageStamina:
                    shortageStaminaStatusView.SetActive(true);
                    break;
                case ViewType.UseCrystalPiece:
                    useCrystalPieceView.SetActive(true);
                    // The inner format call puts Consts.NEED_RETRY_CRYSTAL_PIECE into {0} of the
                    // first text, and the piece-use text follows on a new line.
                    useCrystalPieceLabel.text = string.Format("{0}\n{1}", string.Format(Localization.Get("popup_retry_body_normal_2"), Consts.NEED_RETRY_CRYSTAL_PIECE), Localization.Get("popup_retry_body_use_crystal_piece"));
                    break;
            }

        }

        /// <summary>
        /// Outside the infinite retry count, stamina pays for the retry. With no stamina, one crystal is paid
        /// first. With no crystal, the shop opens. With DebugTool.IS_COMMUNICATION off, no payment
        /// is sent, so the button stays locked.
        /// </summary>
        public override void OnClickLeftButton()
        {
            if (isPushButton == true)
            {
                return;
            }

            ShanghaiSceneManager scene = ObnedorTools.FindObject<ShanghaiSceneManager>();
            switch (viewType)
            {
                case ViewType.Normal:
                case ViewType.ShortageStamina:
                    if (!scene.IsInfiniteStageRetryCount())
                    {
                        if (UserDataUtil.IsSufficientStamina(1) == false)
                        {
                            if (UserDataUtil.IsSufficientCrystal(1) == false)
                            {
                                OpenShopPopup();
                            }
                            else
                            {
                                if (DebugTool.IS_COMMUNICATION == true)
                                {
                                    SendCrystalPayment();
                                }
                            }

                        }
                        else
                        {
                            if (DebugTool.IS_COMMUNICATION == true)
                            {
                                SendHeartPayment();
                            }
                        }
                    }
                    else
                    {
                        OnRetry();
                        base.OnClickLeftButton();
                    }
                    break;
                case ViewType.UseCrystalPiece:
                    // The piece retry runs on the scene only after this popup has finished
                    // closing.
                    OnCloseFinish = () =>
                    {
                        scene.UseCrystalPieceRetry();
                    };
                    base.OnClose();
                    break;
            }
            // Reached on every branch, including the shop and no-communication cases, so any later
            // click returns early until something clears the flag.
            isPushButton = true;
        }

        private void OnClickUnlockButton()
        {
            if (stageRetryCnt == Consts.INFINITE_STAGE_RETRY_COUNT)
            {
                return;
            }

            // The unlimited-item popup opens only after this one has closed.
            OnCloseFinish = () =>
            {
                OpenUnlimitedItemPopup();
            };

            OnClose();
        }


        /// <summary>
        /// Restarts the stage and then its timer, in that order. It is called after a successful
        /// stamina payment or directly at the infinite retry count.
        /// </summary>
        private void OnRetry()
        {
            ShanghaiSceneManager scene = ObnedorTools.FindObject<ShanghaiSceneManager>();
            scene.RetryStage();
            scene.TimeReplay();
        }

        /// <summary>
        /// Sets up the unlimited-item popup. Its left button restarts the stage through
        /// SendMessage, and its OnCloseFinish opens a new RetryPopup, which is followed by the
        /// deadlock popup if the scene is deadlocked.
        /// </summary>
        private void OpenUnlimitedItemPopup()
        {
            UnlimitedItemPopup popup = PopupUtil.CreatePopup<UnlimitedItemPopup>();

            popup.OnLeftButtonCloseFinish = () =>
            {
                ShanghaiSceneManager scene = ObnedorTools.FindObject<ShanghaiSceneManager>();
                scene.SendMessage("RetryStage");
                scene.SendMessage("TimeReplay");
            };

            popup.OnCloseFinish = () =>
            {
                RetryPopup retryPopup = PopupUtil.CreatePopup<RetryPopup>();
                ShanghaiSceneManager scene = ObnedorTools.FindObject<ShanghaiSceneManager>();

                if (scene.IsDeadlocked == true)
                {
                    retryPopup.OnCloseFinish = () =>
                    {
                        PopupUtil.CreatePopup<DeadlockPopup>();
                    };
                }
            };
        }

        private void OpenShopPopup()
        {
            ShopPopup popup = PopupUtil.CreatePopup<ShopPopup>();
            // With IsSameClose, the shop closes itself after a completed purchase. When it closes,
            // this popup redraws and unlocks the left button.
            popup.IsSameClose = true;
            popup.OnCloseFinish = () =>
            {
                UpdateView();
                isPushButton = false;
            };
        }

        /// <summary>
        /// Asks the server to spend one stamina, passing this same method to Indicator.Show as its
        /// second argument. If the reply builds a MainStatus, the stored status is updated and the
        /// stage retries; an ArgumentException shows the communication error and unlocks the button
        /// at once.
        /// </summary>
        private void SendHeartPayment()
        {
            Indicator.Show(null, () => { SendHeartPayment(); });

            ShanghaiStatus ss = UserDataUtil.GetShanghaiStatus();

            Dictionary<string, object> parameter = new Dictionary<string, object>
            {
                { "heart_payment", 1 }
            };

            CommunicationUtil.MainStatus((MFRequestData result) =>
            {
                try
                {
                    MainStatus data = new MainStatus(result);
                    ss.SetMainStatus(data);
                    OnRetry();
                    // The base left-button handling runs only after the stage has been restarted.
                    base.OnClickLeftButton();
                }
                catch (ArgumentException)
                {
                    PopupUtil.CommunicationError(result, false);
                    isPushButton = false;
                }

                Indicator.Stop();
            }, CommunicationUtil.CreateParam(parameter));
        }

        /// <summary>
        /// Spends one crystal first and goes on to the stamina payment only when that reply parses,
        /// so a retry paid with a crystal takes two requests in a row.
        /// </summary>
        private void SendCrystalPayment()
        {
            Indicator.Show(null, () => { SendCrystalPayment(); });

            ShanghaiStatus ss = UserDataUtil.GetShanghaiStatus();

            Dictionary<string, object> parameter = new Dictionary<string, object>
            {
                { "crystal_payment", 1 }
            };

            CommunicationUtil.MainStatus((MFRequestData result) =>
            {
                try
                {
                    MainStatus data = new MainStatus(result);
                    ss.SetMainStatus(data);
                    // The stamina payment keeps the indicator it shows until its own reply.
                    SendHeartPayment();
                }
                catch (ArgumentException)
                {
                    // Here the button is unlocked only when the error popup's callback runs,
                    // unlike the stamina payment, which unlocks straight away.
                    PopupUtil.CommunicationError(result, false, () =>
                    {
                        isPushButton = false;
                    });

                    Indicator.Stop();
                }
            }, CommunicationUtil.CreateParam(parameter));
        }
    }
}
