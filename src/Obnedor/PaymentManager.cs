/*
 * Runs in-app purchasing on top of MobaFramework. CheckProduct is a coroutine that restores
 * finished transactions, asks the store for its product list, then reads shop_list from the server
 * and keeps in itemList only the entries the store also knows. The framework reports results
 * through the listener methods below. Each callback moves the shared state field and appends to
 * actionMessage, which is why the coroutines poll state in wait loops. Purchases, restores and
 * restore counts follow the same pattern. Failures are signalled through the Error, ErrorForce and
 * ShowMessage actions once actionMessage holds the text to show.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// The lower-case callbacks further down take the same kinds of report under other names, and
	/// most of them forward to the upper-case handlers.
	/// </summary>
	public class PaymentManager : MonoBehaviour, IProductRequestListener, IPaymentRequestListener, IRestorePaymentsListener, IRestorePaymentsByStoreKitListener ,IRestoreNumListener
	{
		/// <summary>
		/// Progress and outcome of the current store operation. CheckProduct's wait loops end only
		/// when a callback moves it off Restoreing or Initializing.
		/// </summary>
		public enum State {
			NotInitialized        = 0,
			Restoreing,
			Restored,
			RestoreFailed,
			Initializing,
			Initialized,
			FailedInitialize,
			FailedInitializeInvalid,
			FailedInitializeNotGetList,
			PaymentStart,
			CannotMakePayment,
			PaymentTransactionPurchasedRequestFailed,
			PaymentTransactionCancel,
			PaymentTransactionPurchasedPostRequest,
			PaymentTransactionStateFailed,
			BillingItemAlreadyOwnerd,
			GettingRestoreNum,
			GetRestoreNumError,
			GetRestoreNumSuccess,
			RestoreTransactionFailed,
		}

		/// <summary>
		/// Texts chosen by GetErrormessageByExceptionmessage from the digit at the end of a
		/// "service response error code:" message. No text exists for 2, so that code falls through
		/// to the raw message.
		/// </summary>
		private const string messExceptionErrorMessage0 = "成功";
		private const string messExceptionErrorMessage1 = "処理がキャンセルされました。";
		private const string messExceptionErrorMessage3 = "googlePlayのバージョンが\n古いため、\n処理が行えませんでした。\ngooglePlayのバージョンを\n新しくして、\nもう一度お試しください。";
		private const string messExceptionErrorMessage4 = "googlePlayの購入処理で\nエラーが発生しました。\n（ERR:4）";
		private const string messExceptionErrorMessage5 = "googlePlayの購入処理で\nエラーが発生しました。\n（ERR:5）";
		private const string messExceptionErrorMessage6 = "googlePlayの購入処理で\nエラーが発生しました。\n（ERR:6）";
		private const string messExceptionErrorMessage7 = "googlePlayの購入処理で\nエラーが発生しました。\n（ERR:7）";
		private const string messExceptionErrorMessage8 = "googlePlayの購入処理で\nエラーが発生しました。\n（ERR:8）";

		#region get,set
		/// <summary>
		/// Holds shop_list entries that the store also returned info for, in shop_list order. It is
		/// created in Awake and cleared only when a shop_list reply arrives without error.
		/// </summary>
		public List<StoreData> itemList {get; private set;}
		/// <summary>
		/// Set by OnProductRequestFinished. Until it is set, GetProductInfo returns null and
		/// CheckProduct asks the store for the list again.
		/// </summary>
		public bool isCheckProductList {get; private set;}
		/// <summary>
		/// Marks that CheckProduct has finished, whether it succeeded or failed; state tells which.
		/// Nothing after Awake sets it back to false, so after a first run it stays true.
		/// </summary>
		public bool isCreateItemList {get; private set;}

		private State _state = State.NotInitialized;
		public State state
		{
			get { return _state; }
			// Assigns only when the value changes; no event is raised either way.
			private set {
				if (value != _state) _state = value;
			}
		}

		/// <summary>
		/// Text for the UI. Most callbacks append the raw framework message with a newline, and
		/// failure paths then replace it or prefix it with localized text before raising an action.
		/// </summary>
		public string actionMessage{get; private set;}
		#endregion

		/// <summary>
		/// Product IDs as last delivered by OnProductRequestSuccess or setDummyData. CheckProduct
		/// matches items by the IDs in shop_list, not by this list.
		/// </summary>
		List<string> productIDList = new List<string>();

		/// <summary>
		/// Error is raised for ordinary failures. ErrorForce is raised after an exception callback
		/// has replaced actionMessage with a mapped text, and ShowMessage when a purchase reaches
		/// the post-request step. Each is null-checked before the call.
		/// </summary>
		public System.Action Error;
		public System.Action ErrorForce;
		public System.Action ShowMessage;

		/// <summary>
		/// Awake runs when the component is created, so itemList exists before CheckProduct clears
		/// or fills it.
		/// </summary>
		private void Awake()
		{
			itemList = new List<StoreData> ();
			isCheckProductList = false;
			isCreateItemList = false;
		}

		/// <summary>
		/// Callers start this with StartCoroutine, then watch isCreateItemList and state. Each of
		/// the four exits after the product step sets isCreateItemList, so a caller waiting on it
		/// is released on failure as well as success.
		/// </summary>
		public IEnumerator CheckProduct()
		{
			DeviceConsole.Log("-OZ-:PaymentManager CheckProduct");

			// Only the second assignment reaches GetProductList.
			string moba_keyword = "---useitem---";

			moba_keyword = "itunes";

			yield return null;

			// 初期化メッセージ初期化
			actionMessage = string.Empty;

			// 完了済みの処理をリストア
			Restore();
			DeviceConsole.Log("-OZ-:MobaFramework.RestorePayments Waiting...");

			yield return null;

			// Waits for a restore success or failure callback. The product step runs whether the
			// restore succeeded or failed.
			while (state == State.Restoreing)
			{
				yield return null;
			}
			DeviceConsole.Log("-OZ-:MobaFramework.RestorePayments Waiting out");

			// 商品情報の取得
			if ((isCheckProductList == false) && (state != State.Initializing))
			{
				// 初期化メッセージ初期化
				actionMessage = string.Empty;

				// Set before the request so the loop below waits. OnProductRequestFinished moves
				// it to Initialized, and OnProductRequestFailed or OnProductRequestResponceNull
				// move it to FailedInitialize. The Invalid and NotId callbacks leave it unchanged.
				state = State.Initializing;

				DeviceConsole.Log("-OZ-:MobaFramework.GetProductList useItem");
				if(MobaFramework.GetProductList(moba_keyword, gameObject))
				{
					DeviceConsole.Log("-OZ-:MobaFramework.GetProductList Waiting...");
					while (state == State.Initializing)
					{
						yield return null;
					}
				}
				else
				{
					DeviceConsole.Log("-OZ-:MobaFramework.GetProductList failed");
					// GetProductList returned false, so the wait loop is skipped and the failure
					// is handled below.
					state = State.FailedInitialize;
				}
			}
			else if (isCheckProductList)
			{
				// The store's product list was got by an earlier run.
				state = State.Initialized;
			}
			DeviceConsole.Log("-OZ-:MobaFramework.GetProductList finished");
			// Any state other than Initialized ends the run here, with itemList left as it was.
			if (state != State.Initialized)
			{
				DeviceConsole.Log("-OZ-:MobaFramework.GetProductList state != State.Initialized");
				isCreateItemList = true;
				yield break;
			}
			DeviceConsole.Log("-OZ-:MobaFramework.GetProductList state is State.Initialized");

			// サーバからshop_listを取得
			DeviceConsole.Log("-OZ-:shop_list get");
			// The request is awaited as a nested coroutine, so the code below runs only after the
			// reply is in.
			MFRequest req = MFRequest.AttachRequest(gameObject);

			yield return StartCoroutine(req.StartRequest("shop_list", string.Empty, MFRequest.ConnectionMode.Normal));
			DeviceConsole.Log("-OZ-:shop_list got");

			if (req.requestData.errorType == MFRequestErrorType.Non)
			{
				DeviceConsole.Log("-OZ-:shop_list change to Dictionary");
				// Each value of the reply dictionary is turned into one StoreData; the keys are
				// not used.
				Dictionary<string, object> list = ObnedorTools.ToSimpleDictionary(req.requestData.data);
				DeviceConsole.Log("-OZ-:shop_list changed complete");
				itemList.Clear();

				//--- MobaFrameworkの値をshop_listで上書きし、リストを作成
				foreach (var dic in list.Values)
				{
					DeviceConsole.Log("-OZ-:shop_list changed to list");
					StoreData d = new StoreData(dic as Dictionary<string, object>);
					DeviceConsole.Log("-OZ-:GetProductInfo " + addMessage(d.productID));
					// A null result drops this item from itemList without failing the run.
					FWProductInfo fwpi = GetProductInfo(d.productID);

					if (fwpi != null)
					{
						DeviceConsole.Log("-OZ-:GetProductInfo " + addMessage(d.productID) + " get !!");
						d.OverridePrice(fwpi);

						// One invalid product stops the whole run with FailedInitializeInvalid,
						// leaving itemList with only the items added before it. For example, with
						// shop_list A, B, C where B is invalid, itemList holds just A.
						if (d.productValid == false)
						{
							DeviceConsole.Log("-OZ-:GetProductInfo !d.productValid");
							state = State.FailedInitializeInvalid;
							isCreateItemList = true;
							yield break;
						}
						//--- アイテムリストに追加
						itemList.Add(d);
					}
					else
					{
						DeviceConsole.Log("-OZ-:GetProductInfo is null");
					}
				}
				DeviceConsole.Log("-OZ-:shop_list converted ");

				isCreateItemList = true; // create完了
			}
			else
			{
				DeviceConsole.Log("-OZ-:shop_list initialize failed. not get list");
				state = State.FailedInitializeNotGetList;
				isCreateItemList = true;
				yield break;
			}
		}

		/// <summary>
		/// Fills productIDList with eight IDs and itemList with five hand-built entries, then sets
		/// both flags and Initialized, the same end state as a successful CheckProduct but without
		/// store or server calls. itemList is appended to, not cleared, so a second call duplicates
		/// the entries.
		/// </summary>
		private void setDummyData()
		{
			string s1 = "set1";
			string s2 = "set2";
			string s3 = "set3";
			string s4 = "set4";
			string f1 = "freepath";
			string f2 = "one";
			string s5 = "crystal01";
			string f3 = "crystal02";

			//---iTunes---
			s1 = "itunes.jp.co.obtazo.shanghai.item001";
			s2 = "itunes.jp.co.obtazo.shanghai.item002";
			s3 = "itunes.jp.co.obtazo.shanghai.item003";
			s4 = "itunes.jp.co.obtazo.shanghai.item004";
			f1 = "itunes.jp.co.obtazo.shanghai.item005";

			productIDList = new List<string>();
			productIDList.Add(s1);
			productIDList.Add(s2);
			productIDList.Add(s3);
			productIDList.Add(s4);
			productIDList.Add(f1);
			productIDList.Add(f2);
			productIDList.Add(s5);
			productIDList.Add(f3);

			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic["item_id"] = "100";
			dic["product_id"] = s1;
			dic["title"] = "クリスタル１個 (上海)";
			dic["description"] = "クリスタル１個を購入します。";
			dic["price"] = "¥100";
			dic["priceLocale"] = "¥100";
			dic["display"] = "1";
			dic["link_item_id"] = "101";
			dic["crystalnum"] = "1";
			StoreData data = new StoreData(dic);
			itemList.Add(data);

			dic = new Dictionary<string, object>();
			dic["item_id"] = "101";
			dic["product_id"] = s2;
			dic["title"] = "クリスタル６個 (上海)";
			dic["description"] = "クリスタル６個を購入します。";
			dic["price"] = "¥500";
			dic["priceLocale"] = "¥500";
			dic["display"] = "1";
			dic["link_item_id"] = "101";
			dic["crystalnum"] = "6";
			data = new StoreData(dic);
			itemList.Add(data);

			dic = new Dictionary<string, object>();
			dic["item_id"] = "102";
			dic["product_id"] = s3;
			dic["title"] = "クリスタル１５個 (上海)";
			dic["description"] = "クリスタル１５個を購入します。";
			dic["price"] = "¥1,000";
			dic["priceLocale"] = "¥1,000";
			dic["display"] = "1";
			dic["link_item_id"] = "101";
			dic["crystalnum"] = "15";
			data = new StoreData(dic);
			itemList.Add(data);

			dic = new Dictionary<string, object>();
			dic["item_id"] = "103";
			dic["product_id"] = s4;
			dic["title"] = "クリスタル２０個 (上海)";
			dic["description"] = "クリスタル２０個を購入します。";
			dic["price"] = "¥2,000";
			dic["priceLocale"] = "¥2,000";
			dic["display"] = "1";
			dic["link_item_id"] = "101";
			dic["crystalnum"] = "20";
			data = new StoreData(dic);
			itemList.Add(data);

			dic = new Dictionary<string, object>();
			dic["item_id"] = "104";
			dic["product_id"] = f1;
			dic["title"] = "クリスタル７５個 (上海)";
			dic["description"] = "クリスタル７５個を購入します。";
			dic["price"] = "¥3,800";
			dic["priceLocale"] = "¥3,800";
			dic["display"] = "1";
			dic["link_item_id"] = "101";
			dic["crystalnum"] = "75";
			data = new StoreData(dic);
			itemList.Add(data);

			isCheckProductList = true;
			isCreateItemList = true;
			state = State.Initialized;
		}

		/// <summary>
		/// Returns null before the store list has been checked or for a null or empty ID. Otherwise
		/// it logs the framework's result field by field and returns it unchanged, null included.
		/// </summary>
		public FWProductInfo GetProductInfo(string product_id)
		{
			DeviceConsole.Log("-OZ-:GetProductInfo " + nullCheckString(product_id));

			if (isCheckProductList == false)
			{
				DeviceConsole.Log("-OZ-:!isCheckProductList");
				return null;
			}
			if (string.IsNullOrEmpty(product_id))
			{
				DeviceConsole.Log("-OZ-:string.IsNullOrEmpty(product_id)");
				return null;
			}

			FWProductInfo fwpi = MobaFramework.GetProductInfo(product_id);

			if (fwpi != null)
			{
				DeviceConsole.Log("-OZ-:productId:" + nullCheckString(fwpi.productId));
				DeviceConsole.Log("-OZ-:price:" + nullCheckString(fwpi.price));
				DeviceConsole.Log("-OZ-:priceLocale:" + nullCheckString(fwpi.priceLocale));
				DeviceConsole.Log("-OZ-:title:" + nullCheckString(fwpi.title));
				DeviceConsole.Log("-OZ-:description:" + nullCheckString(fwpi.description));
			}
			else
			{
				DeviceConsole.Log("-OZ-:GetProductInfo is null");
			}

			return fwpi;
		}

		/// ==================================================================
		/// エディタ用
		/// エディタから GetProdictList 呼び出し用
		/// ==================================================================
		private void EditorCallGetProdictList()
		{
			// Ends CheckProduct's Initializing wait as OnProductRequestFinished does, but leaves
			// isCheckProductList false. GetProductInfo then returns null for every item, so
			// itemList stays empty.
			state = State.Initialized;
		}

		#region IProductRequestListener
		public void OnProductRequestSuccess (string message)
		{
			DeviceConsole.Log("-OZ-:OnProductRequestSuccess : " + nullCheckString(message));

			if (string.IsNullOrEmpty(message) == false)
			{
				actionMessage += addMessage(message);

				// The message is a JSON array of product ID strings; it replaces the previous
				// productIDList.
				List<object> json = MiniJSON.Json.Deserialize(message) as List<object>;
				productIDList = new List<string>(json.Cast<string>());
			}
		}

		public void OnProductRequestFailed (string message)
		{
			actionMessage += addMessage(message);
			DeviceConsole.Log("-OZ-:OnProductRequestFailed : " + nullCheckString(message));
			state = State.FailedInitialize;
		}

		public void OnProductRequestInvalid (string message)
		{
			actionMessage += addMessage(message);
			DeviceConsole.Log("-OZ-:OnProductRequestInvalid : " + nullCheckString(message));
		}

		public void OnProductRequestResponceNull (string message)
		{
			actionMessage += addMessage(message);
			DeviceConsole.Log("OnProductRequestResponceNull : " + nullCheckString(message));
			state = State.FailedInitialize;
		}

		public void OnProductRequestNotId (string message)
		{
			actionMessage += addMessage(message);
			DeviceConsole.Log("-OZ-:OnProductRequestNotId : " + nullCheckString(message));
		}

		public void OnProductRequestFinished (string message)
		{
			actionMessage += addMessage(message);
			DeviceConsole.Log("-OZ-:OnProductRequestFinished : " + nullCheckString(message));
			// Ends the Initializing wait in CheckProduct with success. isCheckProductList then
			// lets GetProductInfo answer.
			state = State.Initialized;
			isCheckProductList = true;
		}
		#endregion
		/// <summary>
		/// onProductRequestNotId forwards to OnProductRequestSuccess, not to OnProductRequestNotId,
		/// so its message is parsed as an ID list.
		/// </summary>
		public void onProductRequestNotId (string message) {OnProductRequestSuccess (message);}
		public void onProductRequestInvalid (string message) {OnProductRequestInvalid (message);}
		/// <summary>
		/// One message carries both steps: the ID list is parsed, then state becomes Initialized.
		/// </summary>
		public void onProductRequestInfo (string message)
		{
			OnProductRequestSuccess (message);
			OnProductRequestFinished (message);
		}
		public void onProductRequestException (string message)
		{
			DeviceConsole.Log("-OZ-:onProductRequestException : " + nullCheckString(message));
			// Replaces the accumulated text rather than appending, and raises ErrorForce instead
			// of Error. state is left as it was.
			actionMessage = GetErrormessageByExceptionmessage(message);

			if (ErrorForce != null) ErrorForce();
		}

		/// <summary>
		/// Only the start of the purchase happens here; the outcome arrives later through the
		/// payment callbacks, which set state. If the product list has not been checked,
		/// GetProductInfo gives null for pid.
		/// </summary>
		public IEnumerator PaymentProduct(string pid)
		{
			DeviceConsole.Log("-OZ-:PaymentProduct");
			state = State.PaymentStart;
			actionMessage = string.Empty;

			if(MobaFramework.PaymentProduct(GetProductInfo(pid), gameObject) == false)
			{
				DeviceConsole.Log("-OZ-:MobaFramework.PaymentProduct error");
				// Only a false return is handled here. Otherwise this coroutine yields one frame
				// and ends.
				actionMessage += Localization.Get("payment_product");

				if (Error != null) Error();
				yield break;
			}

			yield return null;
		}

		#region IPaymentRequestListener
		public void OnCannotMakePayment (string message) {
			actionMessage += addMessage(message);
			DeviceConsole.Log("-OZ-:OnCannotMakePayment");
			state = State.CannotMakePayment;
			actionMessage += Localization.Get("payment_on_cannot_make_payment");

			if (Error != null) Error();
		}

		public void OnPaymentTransactionPurchasedRequestFailed (string message)
		{
			state = State.PaymentTransactionPurchasedRequestFailed;
			actionMessage += addMessage(message);
			DeviceConsole.Log("-OZ-:OnPaymentTransactionPurchasedRequestFailed : " + nullCheckString(message));
			// addActionMessage puts the accumulated framework text after the localized text, with
			// a blank line between. For example, "X" and "msg\n" give "X\n\nmsg\n"; with nothing
			// accumulated, only "X" remains.
			actionMessage = Localization.Get("payment_on_payment_transaction_purchased_request_failed") + addActionMessage(actionMessage);

			if (Error != null) Error();
		}

		public void OnPaymentTransactionCancel (string message)
		{
			state = State.PaymentTransactionCancel;
			actionMessage += addMessage(message);
			DeviceConsole.Log("-OZ-:OnPaymentTransactionCancel : " + nullCheckString(message));
			// Overwrites, so the framework message appended above is dropped and only the
			// localized text is shown.
			actionMessage = Localization.Get("payment_on_payment_transaction_cancel");

			if (Error != null) Error();
		}

		public void OnPaymentTransactionPurchasedPrepareRequest (string message)
		{
			actionMessage += addMessage(message);
			DeviceConsole.Log("-OZ-:OnPaymentTransactionPurchasedPrepareRequest : " + nullCheckString(message));
		}

		public void OnPaymentTransactionPurchasedPostRequest (string message)
		{
			state = State.PaymentTransactionPurchasedPostRequest;
			actionMessage += addMessage(message);
			DeviceConsole.Log("-OZ-:OnPaymentTransactionPurchasedPostRequest : " + nullCheckString(message));
			// Not a failure: ShowMessage is raised instead of Error, with only the localized text.
			actionMessage = Localization.Get("payment_on_payment_transaction_purchased_post_request");

			if (ShowMessage != null) ShowMessage();
		}

		public void OnPaymentTransactionStateFailed (string message)
		{
			state = State.PaymentTransactionStateFailed;
			actionMessage += addMessage(message);
			DeviceConsole.Log("-OZ-:OnPaymentTransactionStateFailed : " + nullCheckString(message));
			actionMessage = Localization.Get("payment_on_payment_transaction_state_failed") + addActionMessage(actionMessage);

			if (Error != null) Error();
		}

		public void OnPaymentTransactionPurchasing (string message)
		{
			actionMessage += addMessage(message);
			DeviceConsole.Log("-OZ-:OnPaymentTransactionPurchasing : " + nullCheckString(message));
		}
		public void onPaymentTransactionPurchasedRequestFailed (string message) { OnPaymentTransactionPurchasedRequestFailed (message); }
		public void onPaymentTransactionPurchasedPrepareRequest (string message) { OnPaymentTransactionPurchasedPrepareRequest (message); }
		public void onPaymentTransactionPurchasedPostRequest (string message) { OnPaymentTransactionPurchasedPostRequest (message); }
		public void onPaymentTransactionPurchasedFinished (string message) {
			actionMessage += addMessage(message);
			DeviceConsole.Log("-OZ-:onPaymentTransactionPurchasedFinished : " + nullCheckString(message));
		}
		public void onPaymentTransactionCancel (string message) { OnPaymentTransactionCancel (message); }

		public void onStartBillingSuccess (string message)
		{
			actionMessage += addMessage(message);
			Indicator.Show(null, null, 120.0f);
			DeviceConsole.Log("-OZ-:onStartBillingSuccess : " + nullCheckString(message));
		}
		public void onStartBillingItemAlreadyOwnerd (string message)
		{
			state = State.BillingItemAlreadyOwnerd;
			actionMessage += addMessage(message);
			DeviceConsole.Log("-OZ-:onStartBillingItemAlreadyOwnerd : " + nullCheckString(message));
			// Overwrites the appended framework text with the localized message before Error is
			// raised.
			actionMessage = Localization.Get("payment_on_start_billingItem_already_ownerd");

			if (Error != null) Error();
		}
		public void onStartBillingException (string message)
		{
			DeviceConsole.Log("-OZ-:onStartBillingException : " + nullCheckString(message));
			// The framework message is mapped through the error-code table and replaces earlier
			// text; state is not changed.
			actionMessage = GetErrormessageByExceptionmessage(message);

			if (ErrorForce != null) ErrorForce();
		}

		public void onConsumeSuccess (string message)
		{
			actionMessage += addMessage(message);
			DeviceConsole.Log("-OZ-:onConsumeSuccess : " + nullCheckString(message));
		}
		public void onConsumeFailed (string message)
		{
			actionMessage += addMessage(message);
			DeviceConsole.Log("-OZ-:onConsumeFailed : " + nullCheckString(message));
		}
		public void onConsumeException (string message)
		{
			DeviceConsole.Log("-OZ-:onConsumeException : " + nullCheckString(message));
			actionMessage = GetErrormessageByExceptionmessage(message);

			if (ErrorForce != null) ErrorForce();
		}
		#endregion

		#region IRestorePaymentsListener

		/// <summary>
		/// Clears actionMessage before restoring, which Restore alone does not do.
		/// </summary>
		public void Restore_StoreKit()
		{
			DeviceConsole.Log("-OZ-:Restore_StoreKit");
			// 初期化メッセージ初期化
			actionMessage = string.Empty;

			Restore();
		}
		/// リストア処理開始
		public void Restore()
		{
			DeviceConsole.Log("-OZ-:MobaFramework.RestorePayments");

			// Restoreing holds CheckProduct's wait loop until a restore callback sets Restored or
			// RestoreFailed. The framework is given the GameObject's name, not the object itself.
			state = State.Restoreing;
			MobaFramework.RestorePayments(gameObject.name);
		}

		public void OnRestoreTransactionPrepareRequest (string message)
		{
			actionMessage += addMessage(message);
			DeviceConsole.Log("-OZ-:OnRestoreTransactionPrepareRequest : " + nullCheckString(message));
		}
		public void OnRestoreTransactionPostRequest (string message)
		{
			actionMessage += addMessage(message);
			DeviceConsole.Log("-OZ-:OnRestoreTransactionPostRequest : " + nullCheckString(message));
		}
		public void OnRestoreTransactionFailed (string message)
		{
			actionMessage += addMessage(message);
			DeviceConsole.Log("-OZ-:OnRestoreTransactionFailed : " + nullCheckString(message));
			state = State.RestoreFailed;
			actionMessage = Localization.Get("payment_on_restore_failed") + addActionMessage(actionMessage);

			if (Error != null) Error();
		}
		public void OnRestoreTransactionFinished (string message)
		{
			// Asks the framework for more restore data instead of finishing. state stays
			// Restoreing, so only a finished or failed restore callback ends the wait.
			actionMessage += addMessage(message);
			DeviceConsole.Log("-OZ-:OnRestoreTransactionFinished : " + nullCheckString(message));

			// データ要求（繰り返し）
			MobaFramework.RestorePayments(gameObject.name);
		}
		// ==================================
		#endregion

		#region - IRestorePaymentsByStoreKitListener
		public void OnRestorePrepareRequest(string message)
		{
			actionMessage += addMessage(message);
			DeviceConsole.Log("-OZ-:OnRestorePrepareRequest : " + nullCheckString(message));
		}
		public void OnRestorePostRequest(string message)
		{
			actionMessage += addMessage(message);
			DeviceConsole.Log("-OZ-:OnRestorePostRequest : " + nullCheckString(message));
		}
		public void OnRestoreFailed(string message)
		{
			actionMessage += addMessage(message);
			DeviceConsole.Log("-OZ-:OnRestoreFailed : " + nullCheckString(message));
			state = State.RestoreFailed;
			actionMessage = Localization.Get("payment_on_restore_failed") + addActionMessage(actionMessage);

			if (Error != null) Error();
		}
		public void OnRestoreFinished (string message)
		{
			actionMessage += addMessage(message);
			DeviceConsole.Log("-OZ-:OnRestoreFinished : " + nullCheckString(message));
			// Ends the Restoreing wait in CheckProduct.
			state = State.Restored;
		}
		#endregion

		#region - IRestorePaymentsByStoreKitListener
		/// <summary>
		/// These behave like the upper-case handlers above. onRestoreException is handled like a
		/// failure, using the localized restore text rather than the error-code table.
		/// </summary>
		public void onRestorePrepareRequest (string message)
		{
			actionMessage += addMessage(message);
			DeviceConsole.Log("-OZ-:onRestorePrepareRequest : " + nullCheckString(message));
		}
		public void onRestorePostRequest (string message)
		{
			actionMessage += addMessage(message);
			DeviceConsole.Log("-OZ-:onRestorePostRequest : " + nullCheckString(message));
		}
		public void onRestoreFinished (string message)
		{
			actionMessage += addMessage(message);
			DeviceConsole.Log("-OZ-:onRestoreFinished : " + nullCheckString(message));
			state = State.Restored;
		}
		public void onRestoreFailed (string message)
		{
			actionMessage += addMessage(message);
			DeviceConsole.Log("-OZ-:onRestoreFailed : " + nullCheckString(message));
			state = State.RestoreFailed;
			actionMessage = Localization.Get("payment_on_restore_failed") + addActionMessage(actionMessage);

			if (Error != null) Error();
		}
		public void onRestoreException (string message)
		{
			actionMessage += addMessage(message);
			DeviceConsole.Log("-OZ-:onRestoreException : " + nullCheckString(message));
			state = State.RestoreFailed;
			actionMessage = Localization.Get("payment_on_restore_failed") + addActionMessage(actionMessage);

			if (Error != null) Error();
		}
		#endregion

		#region IRestorePaymentsNumListener
		
		//要求開始
		public void GetRestoreItemNum()
		{
			// A caller can poll state until onRestoreNum or onRestorePaymentNumException sets
			// GetRestoreNumSuccess or GetRestoreNumError.
			state = State.GettingRestoreNum;
			
			DeviceConsole.Log("-OZ-:paymentMnanager GetRestoreItemNum");
			MobaFramework.GetRestoreItemNum(gameObject.name);
		}
		
		public void onRestoreNum(string message)
		{
			// Replaces rather than appends, so on success actionMessage holds exactly the
			// framework's reply.
			actionMessage = message;
			
			DeviceConsole.Log("-OZ-:paymentMnanager onRestoreNum : " + nullCheckString(message));
			state = State.GetRestoreNumSuccess;
		}
		
		public void onRestorePaymentNumException(string message)
		{
			actionMessage = message;
			
			DeviceConsole.Log("-OZ-:paymentMnanager onRestorePaymentNumException : " + nullCheckString(message));
			state = State.GetRestoreNumError;
		}
		
		#endregion

		/// <summary>
		/// Only the final character is passed to ObnedorTools.ToInt. A message ending in "service
		/// response error code:5" passes "5", which read as 5 selects messExceptionErrorMessage5. A
		/// two-digit code such as 10 passes only its last "0".
		/// </summary>
		private string GetErrormessageByExceptionmessage(string mess)
		{
			int messageNum = -1;
			// A message without this marker keeps messageNum at -1 and is returned as is.
			if (mess.IndexOf("service response error code:") >= 0)
			{
				messageNum = ObnedorTools.ToInt(mess.Substring(mess.Length - 1));
			}
			string actionMess = "";
			switch (messageNum)
			{
			case 0: actionMess = messExceptionErrorMessage0; break;
			case 1: actionMess = messExceptionErrorMessage1; break;
			case 3: actionMess = messExceptionErrorMessage3; break;
			case 4: actionMess = messExceptionErrorMessage4; break;
			case 5: actionMess = messExceptionErrorMessage5; break;
			case 6: actionMess = messExceptionErrorMessage6; break;
			case 7: actionMess = messExceptionErrorMessage7; break;
			case 8: actionMess = messExceptionErrorMessage8; break;
			default: actionMess = mess; break;
			}
			return actionMess;
		}

		/// <summary>
		/// Returns an empty string for null or empty input, so appending it never adds a lone
		/// newline.
		/// </summary>
		private string addMessage(string mess)
		{
			if (string.IsNullOrEmpty(mess)) return string.Empty;
			return mess + "\n";
		}

		private string addActionMessage(string act)
		{
			if (string.IsNullOrEmpty(act)) return string.Empty;
			return "\n\n" + act;
		}

		/// <summary>
		/// Used for logging, so a missing value shows as the word null.
		/// </summary>
		private string nullCheckString(string mess)
		{
			if (string.IsNullOrEmpty(mess)) return "null";
			return mess;
		}
	}
}
