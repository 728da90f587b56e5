/*
 * Drives in-app purchases through a PaymentManager on the same GameObject, and wraps each step in
 * a restore pass through RestorePopup. On Start, when communication is enabled, it restores and
 * then has PaymentManager build its product list, invoking the return callback if initialization
 * fails. BuyItem stores the success and error callbacks and runs StartPaymentProduct, which
 * restores, points PaymentManager's Error, ErrorForce and ShowMessage delegates at this object,
 * and starts the payment. Success and error both restore again before resolving. A restore that
 * succeeds after a payment error counts as success, while forced errors and failed post-purchase
 * restores return to the "Logo" scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Obnedor
{
    public class ShopObject : MonoBehaviour
    {
        /// <summary>
        /// Fetched in Awake with GetComponent, so a PaymentManager must sit on this GameObject
        /// before Awake runs.
        /// </summary>
        PaymentManager paymentManager = null;

        string SuccessMessage = string.Empty;
        System.Action ReturnCallBack = null;
        System.Action SuccessCallBack = null;
        System.Action ErrorCallBack = null;
        bool bMiniPopup;

        /// <summary>
        /// Holds the last status copied out of RestorePopup by RestoreData. The success and error
        /// coroutines read it right after yielding on RestoreData, so it only means something
        /// directly after that call.
        /// </summary>
        RestorePopup.Status reStatus = RestorePopup.Status.Non;

        void Awake()
        {
            paymentManager = GetComponent<PaymentManager>();
            // Set in Awake so a forced-update error reaches Error_Force even before
            // StartPaymentProduct wires the remaining delegates.
            paymentManager.ErrorForce = Error_Force;
        }

        IEnumerator Start()
        {
            // With communication off, the coroutine ends at once and this object never asks
            // PaymentManager for its product list.
            if (Renvotor.DebugTool.IS_COMMUNICATION == false)
            {
                yield break;
            }
            yield return StartCoroutine(CheckProduct());
        }

        void Update()
        {
        }

        //リストア状態取得
        public IEnumerator RestoreData(bool bSilent)
        {
            DeviceConsole.Log("-OZ-:ShopObject RestoreData");
            // Reset first so that a status left over from an earlier restore is never read as the
            // outcome of this one.
            reStatus = RestorePopup.Status.Non;
            RestorePopup RP = RestorePopup.Create(gameObject, true, true, bSilent);
            // Polls once per frame until the popup reports completion; the status is only final
            // after this loop ends.
            while (!RP.isFinish())
            {
                yield return null;
            }
            reStatus = RP.status;
            RP.DestroyObject();
            DeviceConsole.Log("-OZ-:ShopObject RestoreData finished");
        }

        public void SetPopupSize2Mini()
        {
            bMiniPopup = true;
        }

        public void SetCheckProductErrorReturnCallBack(System.Action callback)
        {
            ReturnCallBack = callback;
        }

        public StoreData GetItemParameter(int iID)
        {
            if (paymentManager == null)
            {
                return null;
            }

            if (!paymentManager.isCreateItemList)
            {
                return null;
            }

            // Counts iID down while walking the list and returns the item when the count reaches
            // zero, so iID is a zero-based position. For example, 2 returns the third item, zero
            // or a negative value returns the first, and a position past the end returns null.
            foreach (StoreData StoreData_ in paymentManager.itemList)
            {
                if (iID <= 0)
                {
                    return StoreData_;
                }
                --iID;
            }
            return null;
        }

        public StoreData GetItemParameter(string pid)
        {
            if (!paymentManager.isCreateItemList)
            {
                return null;
            }

            foreach (StoreData StoreData_ in paymentManager.itemList)
            {
                // string.CompareTo compares using the current culture, and the first item whose
                // productID compares equal to pid is returned.
                if (StoreData_.productID.CompareTo(pid) == 0)
                {
                    return StoreData_;
                }
            }
            return null;
        }
        public StoreData GetItemParameterByItemID(string IID)
        {
            if (!paymentManager.isCreateItemList)
            {
                return null;
            }

            foreach (StoreData StoreData_ in paymentManager.itemList)
            {
                if (StoreData_.itemID.CompareTo(IID) == 0)
                {
                    return StoreData_;
                }
            }
            return null;
        }

        public bool isCheckProductEnd()
        {
            return paymentManager.isCreateItemList;
        }

        IEnumerator CheckProduct()
        {
            Indicator.Show(null, null, 120f);
            // The product query starts only after RestoreData has finished.
            yield return StartCoroutine(RestoreData(false));

            DeviceConsole.Log("-OZ-:start ShopObject CheckProduct");

            if (paymentManager == null)
            {
                DeviceConsole.Log("-OZ-:paymentManager is null");
            }

            Indicator.Show(null, null, 120f);
            yield return StartCoroutine(paymentManager.CheckProduct());
            Indicator.Stop();

            //Android端末で課金アプリがインストールされていない場合にエラー
            if (paymentManager.state == PaymentManager.State.FailedInitialize)
            {
                DeviceConsole.Log("-OZ-:PaymentManager.State.FailedInitialize");
                // ReturnCallBack must already be set through SetCheckProductErrorReturnCallBack,
                // because it is invoked here directly. Both failed-initialization states take this
                // same early exit.
                ReturnCallBack.Invoke();
                yield break;
            }
            else if (paymentManager.state == PaymentManager.State.FailedInitializeInvalid)
            {
                DeviceConsole.Log("-OZ-:PaymentManager.State.FailedInitializeInvalid");
                ReturnCallBack.Invoke();
                yield break;
            }

            DeviceConsole.Log("-OZ-:Fnish ShopObject CheckProduct");
        }

        //１パック羽が取得できれば１パックを返す。
        public string GetOneWingProductID()
        {
            // Has four outcomes: the first product with zero crystals and one wing; an empty
            // string when the list exists but holds no such product; "NG" when building the list
            // failed with FailedInitializeNotGetList; and null while the list is unbuilt for any
            // other reason.
            if (paymentManager.isCreateItemList)
            {
                foreach (StoreData StoreData_ in paymentManager.itemList)
                {
                    DeviceConsole.Log("-OZ-:productID = " + StoreData_.productID);
                    DeviceConsole.Log("-OZ-:Crystal = " + StoreData_.crystalNum);
                    DeviceConsole.Log("-OZ-:wingNum = " + StoreData_.wingNum);
                    if (StoreData_.crystalNum == 0 && StoreData_.wingNum == 1)
                    {
                        return StoreData_.productID;
                    }

                }
                return string.Empty;
            }
            else
            {

                if (paymentManager.state == PaymentManager.State.FailedInitializeNotGetList)
                {
                    return "NG";
                }

            }
            return null;
        }

        public bool BuyItem(string item_id, System.Action successCallBack, System.Action errorCallBack, string successMess)
        {
            SuccessMessage = successMess;

            DeviceConsole.Log("-OZ-:BuyItem");

            // GetProductID matches item_id against productID, so the argument must be a store
            // product id. An unknown id returns null, and BuyItem then returns false without
            // touching the stored callbacks.
            string pID = GetProductID(item_id);

            DeviceConsole.Log("-OZ-:BuyItem " + pID);
            if (pID != null)
            {
                // The callbacks live in fields, so a second BuyItem before the first one resolves
                // replaces them for both purchases.
                SuccessCallBack = successCallBack;
                ErrorCallBack = errorCallBack;
                // Started but not awaited: BuyItem returns true as soon as the coroutine is
                // started, and the outcome arrives later through SuccessCallBack or ErrorCallBack.
                StartCoroutine(StartPaymentProduct(pID));
                return true;
            }
            return false;
        }

        public bool isBuyItemStarted()
        {
            // True only while PaymentManager reports PaymentStart; every other state reads false.
            if (paymentManager.state == PaymentManager.State.PaymentStart)
            {
                return true;
            }

            return false;
        }

        public IEnumerator StartPaymentProduct(string pid)
        {
            //まずリストアだ。
            Indicator.Show(null, null, 120f);
            yield return StartCoroutine(RestoreData(false));

            Indicator.Show(null, null, 120f);
            MFRequest req = MFRequest.AttachRequest(gameObject);
            req.ignoreAutoReactionErrorType = MFRequestErrorType.ResourceVersion;

            // These delegates are how PaymentManager reports back. Error leads to the
            // restore-then-popup path, ErrorForce to the Logo scene, and ShowMessage to the
            // restore-then-success path.
            paymentManager.Error = Error_withRestore;
            paymentManager.ErrorForce = Error_Force;
            paymentManager.ShowMessage = ShowMessage;
            // Not yielded on, so this coroutine finishes right after starting the payment.
            StartCoroutine(paymentManager.PaymentProduct(pid));

        }

        public string GetProductID(string item_id)
        {

            // An empty list returns null before the loop runs. On a match the method returns the
            // same id it was given, which makes it an existence check.
            if (paymentManager.itemList.Count <= 0)
            {
                return null;
            }

            foreach (StoreData StoreData_ in paymentManager.itemList)
            {
                if (StoreData_.productID.CompareTo(item_id) == 0)
                {
                    return StoreData_.productID;
                }
            }
            return null;
        }

        public string GetItemIDfromProductID(string pid)
        {
            if (paymentManager.itemList.Count <= 0)
            {
                return null;
            }

            foreach (StoreData StoreData_ in paymentManager.itemList)
            {
                if (StoreData_.productID.CompareTo(pid) == 0)
                {
                    // Translates from product id to itemID, the reverse of
                    // GetItemParameterByItemID's key.
                    return StoreData_.itemID;
                }
            }
            return null;
        }

        void ShowMessage()
        {
            DeviceConsole.Log("-OZ-:ShopObject ShowMessage");

            // Stops the indicator and then hands off to the success path, which shows the
            // indicator again for its own restore.
            Indicator.Stop();

            SuccessCallBackStart();

        }

        //完了時コールバック
        void SuccessCallBackStart()
        {
            DeviceConsole.Log("-OZ-:ShopObject SuccessCallBackStart");
            StartCoroutine(SuccessCallBackCheck());
        }

        //完了時コールバック
        IEnumerator SuccessCallBackCheck()
        {
            DeviceConsole.Log("-OZ-:ShopObject SuccessCallBackCheck");
            //まずリストアだ。
            Indicator.Show(null, null, 120f);
            yield return StartCoroutine(RestoreData(false));

            // If the post-purchase restore reports GetNumberError or RestoreError, the player goes
            // back to the Logo scene instead of hearing about success. Every other status,
            // including Non, counts as success.
            if (reStatus == RestorePopup.Status.GetNumberError || reStatus == RestorePopup.Status.RestoreError)
            {
                SceneBase scene = ObnedorTools.FindObject<SceneBase>();
                scene.SceneChange("Logo", true, null);
            }
            else
            {
                Indicator.Stop();
                // SuccessCallBack was stored by BuyItem and must be non-null by this point.
                SuccessCallBack.Invoke();
            }
        }

        //アップデート促す
        void Error_Force()
        {
            SceneBase scene=ObnedorTools.FindObject<SceneBase>();
            scene.SceneChange("Logo", true, null);
        }

        void Error_withRestore()
        {
            DeviceConsole.Log("-OZ-:ShopObject Error");

            Indicator.Stop();
            // Reads the message PaymentManager left for this failure before starting the
            // coroutine, so the popup later shows the text as it was at the failure.
            string mess = paymentManager.actionMessage;
            ErrorCallBackStart(mess);
        }

        void ErrorCallBackStart(string mess)
        {
            DeviceConsole.Log("-OZ-:ShopObject ErrorCallBackStart");
            StartCoroutine(ErrorCallBackCheck(mess));
        }

        IEnumerator ErrorCallBackCheck(string mess)
        {
            DeviceConsole.Log("-OZ-:ShopObject ErrorCallBackCheck");
            //まずリストアだ。
            Indicator.Show(null, null, 120f);
            // Passes true for bSilent, the only restore in this class that does so.
            yield return StartCoroutine(RestoreData(true));
            Indicator.Stop();

            //リストアに成功していたら成功時処理に移行
            if (reStatus == RestorePopup.Status.RestoreSuccess)
            {
                // If the restore recovered the purchase, the payment error is dropped and the
                // success callback runs instead.
                SuccessCallBack.Invoke();
            }
            else
            {
                SimplePopup popup = PopupUtil.CreatePopup<SimplePopup>();
                popup.Title = Localization.Get("warning");
                popup.Body = mess;
                // ErrorCallBack runs only after the player closes the warning, not when the popup
                // appears.
                popup.OnCloseFinish = () => { ErrorCallBack.Invoke(); };
            }
        }
    }
}
