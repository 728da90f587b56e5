/*
 * Shop popup that lists crystal products. After opening, it shows the crystal count and builds the
 * list. Without communication the list comes from a default ShopList; otherwise it comes from the
 * PaymentManager on shopObject once its product check ends, and the shop closes with an error
 * popup if fewer than five items come back. A purchase goes through shopObject.BuyItem, then
 * refreshes the main status twice, first with APICallMainStatus and then through
 * CommunicationUtil, before showing the completion popup. isPushButton blocks further purchases
 * and closing while a store purchase is pending, and isFinished blocks closing until the list is
 * fully built.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Renvotor;

using Obnedor;

namespace Obnedor
{
    public class ShopPopup : SimplePopup
    {
        private const string FRAME_PREFAB_PATH = "Prefabs/UI/ViewParts/ShopFrame";

        [SerializeField]
        private CrystalView crystallView;

        [SerializeField]
        private UIGrid grid;

        [SerializeField]
        private ShopObject shopObject;

        private bool isPushButton;
        private bool isFinished;

        /// <summary>
        /// When true, closing the purchase-complete popup also closes the shop; otherwise it only
        /// refreshes the crystal count.
        /// </summary>
        public bool IsSameClose { get; set; }

        protected override void Start()
        {
            base.Start();

            OnOpenFinish = () =>
            {
                UpdateCrystalView();

                if (DebugTool.IS_COMMUNICATION == false)
                {
                    ShopList shopList = new ShopList();
                    StartCoroutine(CreatePresentList(shopList));

                }
                else
                {
                    StartCoroutine(CheckProduct());
                }
            };
        }

        public void UpdateCrystalView()
        {
            ShanghaiStatus status = UserDataUtil.GetShanghaiStatus();
            crystallView.CrystalCount = status.CrystalCnt;
        }

        private System.Collections.IEnumerator CheckProduct()
        {
            // ErrorBack is registered as the check's error return callback before waiting; it
            // changes to the Logo scene.
            shopObject.SetCheckProductErrorReturnCallBack(ErrorBack);

            while (shopObject.isCheckProductEnd() == false)
            {
                yield return null;
            }

            PaymentManager paymentMng = shopObject.GetComponent<PaymentManager>();

            // Fewer than five products, for example four, closes the shop and then shows the
            // product error popup instead of a partial list. base.OnClose is called directly
            // because this class's OnClose refuses while isFinished is false.
            if (paymentMng.itemList.Count < 5)
            {
                OnCloseFinish = () =>
                {
                    OpenGetProductErrorPopup();
                };
                base.OnClose();
                yield break;
            }

            ShopList shopList = new ShopList(paymentMng.itemList);

            StartCoroutine(CreatePresentList(shopList));
        }

        private void OpenGetProductErrorPopup()
        {
            SimplePopup popup = PopupUtil.CreatePopup<SimplePopup>();
            popup.Title = Localization.Get("popup_get_product_error_title");
            popup.Body = Localization.Get("popup_get_product_error_body");
        }

        /// <summary>
        /// Fetches the main status, stores it and shows the completion popup. On an
        /// ArgumentException, the error popup's callback calls this method again with the same
        /// frame.
        /// </summary>
        private void SendMainStatus(ShopFrame frame)
        {
            Indicator.Show();

            CommunicationUtil.MainStatus((MFRequestData result) =>
            {
                try
                {
                    MainStatus data = new MainStatus(result);
                    ShanghaiStatus info = UserDataUtil.GetShanghaiStatus();
                    info.SetMainStatus(data);
                    OpenPurchaseCompletePopup(frame.ShopData);
                    isPushButton = false;
                }
                catch (ArgumentException)
                {
                    PopupUtil.CommunicationError(result, true, delegate ()
                    {
                        SendMainStatus(frame);
                    });
                }

                Indicator.Stop();
            }, null);

        }

        private void ErrorBack()
        {
            SceneBase sceneBase = ObnedorTools.FindObject<SceneBase>();
            sceneBase.SceneChange("Logo", true, null);
        }

        /// <summary>
        /// Adds the crystal piece frame first, then one frame for each product whose display is 1,
        /// each after a 0.1 second wait and followed by a grid reposition. With displays 1, 0, 1
        /// this gives the piece frame plus two product frames. isFinished turns true only when the
        /// loop ends.
        /// </summary>
        private System.Collections.IEnumerator CreatePresentList(ShopList shopList)
        {
            isFinished = false;
            yield return new WaitForSeconds(0.1f);
            CreateCrystalPieceFrame();
            grid.Reposition();

            foreach (ShopList.ShopData shopData in shopList.ShopDatas)
            {
                bool isVisible = shopData.display == 1;
                if (isVisible == false) { continue; }
                yield return new WaitForSeconds(0.1f);
                CreateCrystalFrame(shopData);
                grid.Reposition();
            }

            isFinished = true;
        }

        private ShopFrame CreateCrystalFrame(ShopList.ShopData shopData)
        {
            ShopFrame frame = ObnedorTools.CreateFromResourcePrefabInParent<ShopFrame>(FRAME_PREFAB_PATH, grid.gameObject);
            frame.ShopData = shopData;
            frame.BuyButtonEvent = (ShopFrame target) =>
            {
                OnPurchase(target);
            };
            return frame;
        }

        private void OnPurchase(ShopFrame frame)
        {
            // Without communication no store purchase is made; the main status is refreshed
            // straight away, without taking the isPushButton lock.
            if (DebugTool.IS_COMMUNICATION == false)
            {
                SendMainStatus(frame);
                return;
            }

            if (isPushButton == true)
            {
                return;
            }

            isPushButton = true;
            shopObject.BuyItem(frame.ShopData.productID, ()=>
            {
                StartCoroutine(SuccessBuyItem(frame));
            }, ()=>
            {
                StartCoroutine(FailureBuyItem());
            }, string.Empty);

        }

        /// <summary>
        /// Runs APICallMainStatus to completion, then SendMainStatus, which clears isPushButton
        /// once its reply parses.
        /// </summary>
        private System.Collections.IEnumerator SuccessBuyItem(ShopFrame frame)
        {

            Debug.Log("-SH-:Finish buy item.");

            Indicator.Show();

            APICallMainStatus api = gameObject.AddComponent<APICallMainStatus>();
            yield return StartCoroutine (api.Call ());

            Indicator.Stop();

            SendMainStatus(frame);
        }

        /// <summary>
        /// After a failed purchase, the main status is refreshed and then purchases and closing are
        /// unlocked again.
        /// </summary>
        private System.Collections.IEnumerator FailureBuyItem()
        {
            
            Debug.Log("-SH-:Failed buy item.");

            Indicator.Show();

            APICallMainStatus api = gameObject.AddComponent<APICallMainStatus>();
            yield return StartCoroutine (api.Call ());

            Indicator.Stop();

            isPushButton = false;
        }

        private ShopFrame CreateCrystalPieceFrame()
        {
            ShopFrame frame = ObnedorTools.CreateFromResourcePrefabInParent<ShopFrame>(FRAME_PREFAB_PATH, grid.gameObject);
            frame.ShowCrystalPieceView();
            return frame;
        }

        private void OpenPurchaseCompletePopup(ShopList.ShopData shopData)
        {
            ShanghaiStatus shStatus = UserDataUtil.GetShanghaiStatus();
            // The earlier count is the current count minus the product's crystals: 120 now with a
            // 100-crystal product gives 20 before. The status has already been updated by
            // SendMainStatus at this point.
            int crystalCntBefore = shStatus.CrystalCnt - shopData.crystalNum;

            PurchaseCompletePopup popup = PopupUtil.CreatePopup<PurchaseCompletePopup>();
            popup.UpdateView(crystalCntBefore, shStatus.CrystalCnt);

            if (IsSameClose)
            {
                popup.OnCloseFinish = () =>
                {
                    OnClose();
                };
            }
            else
            {
                popup.OnCloseFinish = () =>
                {
                    UpdateCrystalView();
                };
            }
        }

        public void UpdateStageSelectStatusView()
        {
            StageSelectVer2SceneManager stage = ObnedorTools.FindObject<StageSelectVer2SceneManager>();

            if (stage != null)
            {
                stage.UpdateStatusView();
            }
        }

        /// <summary>
        /// Closing is refused while the list is still being built or a purchase is pending.
        /// </summary>
        public override void OnClose()
        {
            if (isFinished == false)
            {
                return;
            }

            if (isPushButton == true)
            {
                return;
            }
            base.OnClose();
        }
    }
}
