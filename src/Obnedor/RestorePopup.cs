/*
 * Runs a purchase-restore check as a popup component. Create instantiates the prefab and sets its
 * flags. Start checks the connection, asks the PaymentManager on the same object how many items
 * can be restored, and then restores, reports that nothing needs restoring, or reports an error.
 * Progress is followed by polling PaymentManager.state once per frame; the outcome is left in
 * status, and Finished raises bFinish for a caller that polls isFinish, reads status and then
 * calls DestroyObject. bSilent suppresses every message popup, bDispAtExist skips only the prompts
 * before restoring or finishing, and bForce decides whether failures send the player back to the
 * Logo scene.
 */
using System.Collections;
using Obnedor;
using UnityEngine;

namespace Obnedor
{
    public class RestorePopup : MonoBehaviour
    {

        /// <summary>
        /// Outcome read by the caller once isFinish returns true. Non is the value from Awake until
        /// a branch of Start or the restore sets another, and in the silent path FinishOperation
        /// can replace RestoreSuccess with NetworkError.
        /// </summary>
        public enum Status
        {
            Non = 0,
            NetworkError = 1,
            GetNumberError = 2,
            NotNeedRestore = 3,
            RestoreSuccess = 4,
            RestoreError = 5

        }

        private const string PrefabPath = "Prefabs/UI/Popup/RestorePopup";
        private SceneBase sceneBase;
        private bool bFinish = false;
        private bool bDispAtExist = false;
        /// <summary>
        /// Defaults to true. In a non-silent popup with this set, a missing connection or a restore
        /// error ends in a change to the Logo scene instead of finishing.
        /// </summary>
        private bool bForce = true;
        private bool bSilent = false;

        public RestorePopup.Status status = RestorePopup.Status.Non;
        /// <summary>
        /// Taken from the same GameObject in Awake, so the prefab has to carry a PaymentManager;
        /// every request and every state poll goes through it.
        /// </summary>
        private PaymentManager paymentManager = null;

        /// <summary>
        /// Unity runs Start only after this returns, so the flags set through setInitParam are
        /// already in place when Start reads them.
        /// </summary>
        public static RestorePopup Create(GameObject top, bool _bDispAtExist, bool _bForce, bool _bSilent)
        {
            RestorePopup popup = ObnedorTools.CreateFromResourcePrefabInParent<RestorePopup>(PrefabPath, top);
            popup.setInitParam(_bDispAtExist, _bForce, _bSilent);
            return popup;
        }

        private void setInitParam(bool _bDispAtExist, bool _bForce, bool _bSilent)
        {
            bDispAtExist = _bDispAtExist;
            bForce = _bForce;
            bSilent = _bSilent;
        }

        private void Awake()
        {
            bFinish = false;
            status = Status.Non;
            paymentManager = gameObject.GetComponent<PaymentManager>() as PaymentManager;
            sceneBase = ObnedorTools.FindObject<SceneBase>();
        }

        private IEnumerator Start()
        {
           
            // Without a connection the check stops here only when bForce is set; with bForce false
            // it goes on to request the restore count anyway.
            if (!MFRequest.isConnected && bForce)
            {
                status = RestorePopup.Status.NetworkError;

                if (bSilent == true)
                {
                    Finished();
                }
                else
                {
                    SimplePopup simplePopup = PopupUtil.CreatePopup<SimplePopup>();
                    simplePopup.Title = Localization.Get("popup_info_title");
                    simplePopup.Body = Localization.Get("payment_network_connection_error");

                    // This branch never calls Finished, so bFinish stays false; closing the popup
                    // leaves for the Logo scene instead.
                    simplePopup.OnCloseFinish = () =>
                    {
                        sceneBase.SceneChange("Logo", true, null);
                    };
                }
                yield break;

            }

            Indicator.Show();
            yield return new WaitForSeconds(0.5f);
            paymentManager.GetRestoreItemNum();
            // yield return 0 resumes on the next frame. The loop ends as soon as the manager
            // leaves GettingRestoreNum, whichever state it moves to.
            while (paymentManager.state == PaymentManager.State.GettingRestoreNum)
            {
                yield return 0;
            }
            
            Indicator.Stop();

            if (paymentManager.state == PaymentManager.State.GetRestoreNumSuccess)
            {
                DeviceConsole.Log("-oz- restore num = " + paymentManager.actionMessage);
                // actionMessage holds the count as text here: "2" gives 2 and starts a restore,
                // while "0" takes the NotNeedRestore branch.
                if (ObnedorTools.ToInt(paymentManager.actionMessage) > 0)
                {
                    if (bSilent == true)
                    {
                        StartRestore();
                    }
                    else
                    {
                        // bDispAtExist skips the confirmation prompt; otherwise the restore starts
                        // only after the player closes the prompt.
                        if (bDispAtExist == true)
                        {
                            StartRestore();
                        }
                        else
                        {
                            SimplePopup simplePopup = PopupUtil.CreatePopup<SimplePopup>();
                            simplePopup.Title = Localization.Get("popup_info_title");
                            simplePopup.Body = Localization.Get("payment_need_restore");

                            simplePopup.OnCloseFinish = () =>
                            {
                                StartRestore();
                            };
                        }
                    }
                }
                else
                {
                    status = RestorePopup.Status.NotNeedRestore;
                    if (bSilent == true)
                    {
                        Finished();
                    }
                    else
                    {
                        if (bDispAtExist == true)
                        {
                            Finished();
                        }
                        else
                        {
                            SimplePopup simplePopup = PopupUtil.CreatePopup<SimplePopup>();
                            simplePopup.Title = Localization.Get("popup_info_title");
                            simplePopup.Body = Localization.Get("payment_not_need_restore");

                            simplePopup.OnCloseFinish = () =>
                            {
                                Finished();
                            };
                        }
                    }
                }

            }
            else
            {
                // Any state other than GetRestoreNumSuccess after the wait finishes at once with
                // GetNumberError, with no message even when the popup is not silent.
                status = RestorePopup.Status.GetNumberError;
                Finished();
            }

        }

        /// <summary>
        /// Wraps StartRestoreBody in a coroutine so that plain callbacks, such as a popup's
        /// OnCloseFinish, can start it.
        /// </summary>
        private void StartRestore()
        {
            StartCoroutine(StartRestoreBody());
        }

        private IEnumerator StartRestoreBody()
        {

            Indicator.Show();
            // Set before Restore_StoreKit so the manager's Error delegate already points at this
            // popup's Error when the restore begins.
            paymentManager.Error = Error;
            paymentManager.Restore_StoreKit();
            // One frame passes before the first poll, so the state logged and tested below is read
            // after Restore_StoreKit has had a frame.
            yield return 0;

            DeviceConsole.Log("-oz- StartRestoreBody start= "+paymentManager.state);

            while (paymentManager.state == PaymentManager.State.Restoreing)
            {
                yield return 0;
            }

            DeviceConsole.Log("-oz- StartRestoreBody NoError= "+paymentManager.state);

            // Only Restored is acted on here; in any other end state this coroutine ends without
            // touching status or bFinish.
            if (paymentManager.state == PaymentManager.State.Restored)
            {
                Indicator.Stop();

                if (bSilent == true)
                {
                    FinishedAndMainstatus();
                }
                else
                {
                    SimplePopup simplePopup = PopupUtil.CreatePopup<SimplePopup>();
                    simplePopup.Title = Localization.Get("popup_info_title");
                    simplePopup.Body = Localization.Get ("payment_on_restored");

                    simplePopup.OnCloseFinish = () =>
                    {
                        FinishedAndMainstatus();
                    };
                }

                DeviceConsole.Log("-oz- StartRestoreBody Finish= "+paymentManager.state);
            }

            DeviceConsole.Log("-oz- StartRestoreBody End= "+paymentManager.state);

        }

        private void Error()
        {
            Indicator.Stop();

            status = RestorePopup.Status.RestoreError;

            // The manager's actionMessage is shown as it is, not looked up through Localization.
            string str = paymentManager.actionMessage;
            if (bSilent == true)
            {
                GotoTop();
            }
            else
            {
                SimplePopup simplePopup = PopupUtil.CreatePopup<SimplePopup>();
                simplePopup.Title = Localization.Get("warning");
                simplePopup.Body = str;

                simplePopup.OnCloseFinish = () =>
            {
                GotoTop();
            };

            }

        }

        /// <summary>
        /// Decides how a restore error ends. Silent or non-forced popups just finish with
        /// RestoreError kept in status, while a forced, non-silent popup changes to the Logo scene
        /// without finishing.
        /// </summary>
        private void GotoTop()
        {
            Indicator.Stop();
            if (bSilent == true)
            {
                Finished();
            }
            else
            {
                if (bForce == false)
                {
                    Finished();
                }
                else
                {
                    ObnedorTools.FindObject<SceneBase>().SceneChange("Logo", true, null);
                }
            }
        }

        private void Finished()
        {
            bFinish = true;
        }

        private void FinishedAndMainstatus()
        {
            StartCoroutine (FinishOperation ());
        }


        /// <summary>
        /// Marks success first, then refreshes the main status. The silent path uses
        /// APICallMainStatus and checks its errors; the other path uses APICallForceMainStatus and
        /// does not inspect the result. Finished runs only after the call's coroutine has
        /// completed.
        /// </summary>
        private IEnumerator FinishOperation()
        {
            status = RestorePopup.Status.RestoreSuccess;

            if (bSilent == true)
            {
                APICallMainStatus api = gameObject.AddComponent<APICallMainStatus>();

                yield return StartCoroutine (api.Call ());

                // RequestErrorType is tested as bit flags. If any one of NotConnect, Http,
                // SunServer or InvalidJSON is set, the RestoreSuccess above becomes NetworkError,
                // even though the store restore itself succeeded.
                if ((api.RequestErrorType & MFRequestErrorType.NotConnect) == MFRequestErrorType.NotConnect	||
                    (api.RequestErrorType & MFRequestErrorType.Http      ) == MFRequestErrorType.Http        ||
                    (api.RequestErrorType & MFRequestErrorType.SunServer ) == MFRequestErrorType.SunServer   ||
                    (api.RequestErrorType & MFRequestErrorType.InvalidJSON) == MFRequestErrorType.InvalidJSON)
                {
                    status = RestorePopup.Status.NetworkError;
                }

            }
            else
            {
                APICallForceMainStatus api = gameObject.AddComponent<APICallForceMainStatus>();
                DeviceConsole.Log("-oz- FinishOperation Call");
                yield return StartCoroutine (api.Call ());
                DeviceConsole.Log("-oz- FinishOperation Finished");
            }

            Finished();
        }

        public bool isFinish()
        {
            return bFinish;
        }

        /// <summary>
        /// Destroys the whole GameObject, including the PaymentManager on it.
        /// </summary>
        public void DestroyObject()
        {
            Destroy(gameObject);
        }
    }
}
