/*
 * Debug scene that fires single server requests through CommunicationUtil with fixed test
 * parameters and logs each reply. Each request method shows the Indicator with 120f as its third
 * argument and sends one call. In the reply callback it passes the result to FinishCommon before
 * stopping the indicator. FinishCommon warns on replies that count as successful but carry a
 * response code other than "2000", then writes the response data to the log as JSON.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Obnedor{
    /// <summary>
    /// テスト用シーケンス
    /// </summary>
    public class DebugSceneManager : SceneBase {
		private void MainStatus()
        {
            Indicator.Show(null,null, 120f);
			// MainStatus takes an optional parameter list as its second argument; null here sends
			// the plain status request, while the payment methods below reuse this same call with
			// a list.
			CommunicationUtil.MainStatus((result) =>
            {
                FinishCommon(result);
                Indicator.Stop();
			}, null);
        }

        private void MainInvite()
        {
            Indicator.Show(null,null, 120f);
            // The empty string fills the first argument, so no real value is sent for it;
            // HandoverRegist and ShopIspurchase do the same.
            CommunicationUtil.MainInvite(string.Empty, (result) =>
            {
                FinishCommon(result);
                Indicator.Stop();
            });
        }

        private void MainNews()
        {
            Indicator.Show(null,null, 120f);
            CommunicationUtil.MainNews((result) =>
            {
                FinishCommon(result);
                Indicator.Stop();
            });
        }

        private void HandoverCode()
        {
            Indicator.Show(null,null, 120f);
            CommunicationUtil.HandoverCode((result) =>
            {
                FinishCommon(result);
                Indicator.Stop();
            });
        }

        private void HandoverRegist()
        {
            Indicator.Show(null,null, 120f);
            CommunicationUtil.HandoverRegist(string.Empty, (result) =>
            {
                FinishCommon(result);
                Indicator.Stop();
            });
        }

        private void UserInquirycode()
        {
            Indicator.Show(null,null, 120f);
            CommunicationUtil.UserInquirycode((result) =>
            {
                FinishCommon(result);
                Indicator.Stop();
            });
        }

        private void PresentList()
        {
            Indicator.Show(null,null, 120f);
            CommunicationUtil.PresentList((result) =>
            {
                FinishCommon(result);
                Indicator.Stop();
            });
        }

        private void PresentReceive()
        {
            Indicator.Show(null,null, 120f);
            CommunicationUtil.PresentReceive((result) =>
            {
                FinishCommon(result);
                Indicator.Stop();
            });
        }

        private void PresentSinglereceive()
        {
            Indicator.Show(null,null, 120f);
            // This request takes the raw dictionary as its second argument, not a list from
            // CreateParam, and present_id is left empty.
            Dictionary<string, object> param = new Dictionary<string, object>()
            {
                {"present_id", string.Empty}
            };
            CommunicationUtil.PresentSinglereceive((result) =>
            {
                FinishCommon(result);
                Indicator.Stop();
            }, param);
        }

        private void PresentAllreceive()
        {
            Indicator.Show(null,null, 120f);
            CommunicationUtil.PresentAllreceive((result) =>
            {
                FinishCommon(result);
                Indicator.Stop();
            });
        }

        private void PresentHistory()
        {
            Indicator.Show(null,null, 120f);
            CommunicationUtil.PresentHistory((result) =>
            {
                FinishCommon(result);
                Indicator.Stop();
            });
        }

        private void PresentRegistcode()
        {
            Indicator.Show(null,null, 120f);
            // Registration is exercised with one fixed pair of test strings.
            CommunicationUtil.PresentRegistcode("testevent02", "testcode201", (result) =>
            {
                FinishCommon(result);
                Indicator.Stop();
            });
        }

        private void PresentCampaignlist()
        {
            Indicator.Show(null,null, 120f);
            CommunicationUtil.PresentCampaignlist((result) =>
            {
                FinishCommon(result);
                Indicator.Stop();
            });
        }

        private void ShopList()
        {
            Indicator.Show(null,null, 120f);
            CommunicationUtil.ShopList((result) =>
            {
                FinishCommon(result);
                Indicator.Stop();
            });
        }

        private void ShopIspurchase()
        {
            Indicator.Show(null,null, 120f);
            CommunicationUtil.ShopIspurchase(string.Empty, string.Empty, (result) =>
            {
                FinishCommon(result);
                Indicator.Stop();
            });
        }

        private void ShopInfo()
        {
        }

        private void HeartPayment()
        {
            Indicator.Show(null,null, 120f);
            // The heart_payment flag goes through MainStatus, not a separate endpoint; CreateParam
            // turns the dictionary into the list form that MainStatus accepts.
            Dictionary<string, object> param = new Dictionary<string, object>()
            {
                { "heart_payment", 1 }
            };
            CommunicationUtil.MainStatus((result) =>
            {
                FinishCommon(result);
                Indicator.Stop();
            }, CommunicationUtil.CreateParam(param));
        }

        private void CrystalPayment()
        {
            Indicator.Show(null,null, 120f);
            // Same shape as HeartPayment, with crystal_payment set to 1 instead.
            Dictionary<string, object> param = new Dictionary<string, object>()
            {
                { "crystal_payment", 1 }
            };
            CommunicationUtil.MainStatus((result) =>
            {
                FinishCommon(result);
                Indicator.Stop();
            }, CommunicationUtil.CreateParam(param));
        }
		
        private void UnlimitedPayment()
        {
            Indicator.Show(null,null, 120f);
            // Unlike the two payments above, the list is built by hand around a single dictionary
            // that names the payment type and targets area 1, stage 1.
            Dictionary<string, object> param = new Dictionary<string, object>
            {
                {"type", "unlimited_payment"},
                {"area", 1},
                {"stage", 1}
            };
            CommunicationUtil.MainStatus((result) =>
            {
                FinishCommon(result);
                Indicator.Stop();
            }, new List<Dictionary<string, object>> { param });
        }

        private void GetStageInfo()
        {
            Indicator.Show(null,null, 120f);
            // StageInfo takes a mode string and a list of filter dictionaries; one type/value pair
            // here asks for area 1 with the "get" mode.
            List<Dictionary<string, object>> dataList = new List<Dictionary<string, object>>();
            Dictionary<string, object> param = new Dictionary<string, object>
            {
                {"type", "area"},
                {"value", 1}
            };
            dataList.Add(param);
            CommunicationUtil.StageInfo((result) =>
            {
                FinishCommon(result);
                Indicator.Stop();
            }, "get", dataList);
        }

        private void SetStageInfo()
        {
            Indicator.Show(null,null, 120f);
            // Every field is set to 1 as test data and sent in "set" mode through the same
            // StageInfo call.
            Dictionary<string, object> param = new Dictionary<string, object>
            {
                {"area", 1},
                {"stage", 1},
                {"constellation", 1},
                {"cleartime", 1},
                {"score", 1},
                {"freeplay", 1}
            };

            List<Dictionary<string, object>> dataList = CommunicationUtil.CreateParam(param);
            CommunicationUtil.StageInfo((result) =>
            {
                FinishCommon(result);
                Indicator.Stop();
            }, "set", dataList);
        }

        /// <summary>
        /// Shared by every request method, this runs inside the reply callback before the indicator
        /// stops, so the log is written while the indicator is still up.
        /// </summary>
        private void FinishCommon(MFRequestData result)
        {
            // ResourceVersion counts as success alongside Success, so only those two error types
            // can produce the response-code warning; other failures go straight to the dump.
            bool isSuccess = (result.errorType == MFRequestErrorType.Success ||
                              result.errorType == MFRequestErrorType.ResourceVersion);
            if (isSuccess && result.responseCode != "2000") {
                Debug.LogWarning(result.responseCode.Code + " : " + result.errorMessage);
            }

            // The cast uses as, so data that is not a string-keyed dictionary reaches DumpJsonData
            // as null instead of throwing here.
            Dictionary<string, object> data = result.data as Dictionary<string, object>;
            string json = CommunicationUtil.DumpJsonData(data);
            Debug.Log(json);
        }
    }
}
