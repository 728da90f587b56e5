/*
 * Popup shown when crystal pieces run short. Its left button trades one crystal on the server and
 * then shows the trade result, or opens the shop when the player has no crystal. isPushButton
 * blocks repeated clicks from the first accepted click until a failed trade or the shop closing
 * clears it. OnNextPopupCloseFinish is handed on to the trade result popup as its close callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Obnedor;

namespace Obnedor
{
    public class ShortageCrystalPiecePopup : SimpleTwoButtonPopup
    {
        [SerializeField]
        private CrystalView crystalView;

        public Action OnNextPopupCloseFinish { get; set; }

        private bool isPushButton;

        protected override void Start()
        {
            base.Start();

            OnOpenFinish = () =>
            {
                ShanghaiSceneManager scene = ObnedorTools.FindObject<ShanghaiSceneManager>();
                scene.EnableTouchBlocker(false);
            };

            UpdateView();
        }

        private void UpdateView()
        {
            UpdateCrystalPieceView();
        }

        private void UpdateCrystalPieceView()
        {
            ShanghaiStatus status = UserDataUtil.GetShanghaiStatus();
            crystalView.CrystalCount = status.CrystalCnt;
        }

        public override void OnClickLeftButton()
        {
            if (isPushButton == true)
            {
                return;
            }

            // With no crystal, the shop opens without taking the lock, so the button stays usable.
            if (CanTrade() == false)
            {
                OpenShopPopup();
                return;
            }

            isPushButton = true;
            SendExchangeCrystalPiece();
        }

        private void OnClickUnlockButton()
        {
            if (isPushButton == true)
            {
                return;
            }

            isPushButton = true;

            OnCloseFinish = () =>
            {
                PopupUtil.CreatePopup<UnlimitedItemPopup>();
            };

            base.OnClose();
        }

        private void OnClickBuyButton()
        {
            if (isPushButton == true)
            {
                return;
            }
            isPushButton = true;
            OpenShopPopup();
        }

        private bool CanTrade()
        {
            ShanghaiStatus status = UserDataUtil.GetShanghaiStatus();
            // True when there is at least one crystal: 1 gives 0 and true, while 0 gives -1 and
            // false.
            return status.CrystalCnt - 1 >= 0;
        }

        private void OpenFinishTradeCrystalPopup()
        {
            ShanghaiStatus ss = UserDataUtil.GetShanghaiStatus();

            FinishTradeCrystalPopup popup = PopupUtil.CreatePopup<FinishTradeCrystalPopup>();
            // The before values are rebuilt from the updated status as one crystal more and 100
            // pieces fewer than now; 5 crystals and 230 pieces now give 6 and 130 before. They are
            // static fields, set after the popup has been created.
            FinishTradeCrystalPopup.beforeCrystalCnt = ss.CrystalCnt + 1;
            FinishTradeCrystalPopup.beforeCrystalPieceCnt = ss.CrystalPieceCnt - 100;
            FinishTradeCrystalPopup.afterCrystalCnt = ss.CrystalCnt;
            FinishTradeCrystalPopup.afterCrystalPieceCnt = ss.CrystalPieceCnt;

            popup.OnCloseFinish = OnNextPopupCloseFinish;
        }

        private void OpenShopPopup()
        {
            ShopPopup popup = PopupUtil.CreatePopup<ShopPopup>();
            popup.IsSameClose = true;
            popup.OnCloseFinish = () =>
            {
                UpdateView();
                isPushButton = false;
            };
        }

        private void SendExchangeCrystalPiece()
        {
            Indicator.Show();

            Dictionary<string, object> parameter = new Dictionary<string, object>
            {
                { "exchange_piece_crystal", 1 }
            };

            CommunicationUtil.MainStatus((MFRequestData result) =>
            {
                try
                {
                    MainStatus data = new MainStatus(result);
                    ShanghaiStatus info = UserDataUtil.GetShanghaiStatus();
                    info.SetMainStatus(data);
                    ShanghaiSceneManager scene = ObnedorTools.FindObject<ShanghaiSceneManager>();
                    scene.UpdateCrystalPieceView();
                    // The trade result popup opens only after this popup has closed.
                    OnCloseFinish = () =>
                    {
                        OpenFinishTradeCrystalPopup();
                    };
                    OnClose();
                }
                catch (ArgumentException)
                {
                    // The left button is unlocked so the player can try again.
                    PopupUtil.CommunicationError(result, false);
                    isPushButton = false;
                }

                Indicator.Stop();
            }, CommunicationUtil.CreateParam(parameter));
        }

    }
}
