// Stand-in for the developer's native framework bridge (Obnedor.MobaFramework). The API host comes
// from the setting SHANGHAI_SERVER (e.g. http://127.0.0.1:5080/nsh); without it no base URL is
// obtained and requests fail with the game's own not-connected error. The only header is the
// device's id, which the server stand-in keeps its players by. The store part knows a few crystal
// products and answers every purchase as not paid and every restore as empty, a frame later, as the
// native side does; only a test's own call may make it answer paid or leave a paid transaction for
// a restore. A paid transaction's receipt is posted to the game server stand-in (f=shop_receipt),
// which credits the crystals.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Obnedor
{
	public class MobaFramework
	{
		public static void Init()
		{
		}

		public static void Setup(string serverUrl, string keychainServiceName, string keychainGroup, string frameworkKey)
		{
			Debug.Log("[MobaFramework] setup, framework server " + serverUrl + " (not contacted by the stand-in)");
		}

		public static bool SetupBaseHostpath()
		{
			return !string.IsNullOrEmpty(GetBaseHostpath());
		}

		public static string GetBaseHostpath()
		{
			return Environment.GetEnvironmentVariable("SHANGHAI_SERVER");
		}

		public static void AddFrameworkSite(string url)
		{
		}

		// The framework names the device to the game server in a header; the stand-in keeps that id in
		// the data folder, where the native side keeps it in the keychain.
		public static string MakeHeaders()
		{
			return MiniJSON.Json.Serialize(Headers());
		}

		static Dictionary<string, object> Headers()
		{
			string file = Path.Combine(Application.persistentDataPath, "framework_id");
			if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString("N"));
			return new Dictionary<string, object> { { "X-Device-Id", File.ReadAllText(file) } };
		}

		public static void Destroy()
		{
		}

		// ---- store ----

		static readonly FWProductInfo[] products =
		{
			Product("item001", "1", "¥100"),
			Product("item002", "6", "¥500"),
			Product("item003", "15", "¥1,000"),
			Product("item004", "20", "¥2,000"),
			Product("item005", "75", "¥3,800"),
		};

		// Set by a test only: the store then answers a purchase as paid.
		internal static bool answerPaid;

		// Paid transactions not yet delivered, which a restore delivers; only a test adds one.
		internal static readonly List<string> unfinished = new List<string>();

		static FWProductInfo Product(string id, string crystals, string price)
		{
			return new FWProductInfo { productId = id, title = crystals + " crystals", description = crystals + " crystals", price = price, priceLocale = price };
		}

		// The native side answers through the listener object a frame later, after posting the
		// receipts of the paid transactions to the game server.
		static void Later(GameObject listener, Action<GameObject> answer, params string[] receipts)
		{
			if (listener == null) return;
			listener.GetComponent<MonoBehaviour>().StartCoroutine(Answer(listener, answer, receipts));
		}

		static IEnumerator Answer(GameObject listener, Action<GameObject> answer, string[] receipts)
		{
			yield return null;
			foreach (string productId in receipts)
			{
				yield return new WWW(GetBaseHostpath() + "/index.php?f=shop_receipt", Encoding.UTF8.GetBytes("product_id=" + Uri.EscapeDataString(productId)), new Hashtable(Headers()));
			}
			if (listener != null) answer(listener);
		}

		public static bool GetProductList(string productIds, GameObject listener)
		{
			Later(listener, go =>
			{
				var l = go.GetComponent<IProductRequestListener>();
				l.OnProductRequestSuccess(MiniJSON.Json.Serialize(products.Select(p => p.productId).ToList()));
				l.OnProductRequestFinished(string.Empty);
			});
			return listener != null;
		}

		public static FWProductInfo GetProductInfo(string productId)
		{
			return products.FirstOrDefault(p => p.productId == productId);
		}

		public static bool PaymentProduct(FWProductInfo product, GameObject listener)
		{
			if (product == null || listener == null) return false;
			Debug.Log("[Store] purchase of " + product.productId + (answerPaid ? ": paid (set by a test)" : ": not paid"));
			bool paid = answerPaid;
			Later(listener, go =>
			{
				var l = go.GetComponent<IPaymentRequestListener>();
				if (paid) l.OnPaymentTransactionPurchasedPostRequest(product.productId);
				else l.OnPaymentTransactionStateFailed("not paid");
			}, paid ? new[] { product.productId } : new string[0]);
			return true;
		}

		public static void RestorePayments(string arg)
		{
			string[] receipts = unfinished.ToArray();
			unfinished.Clear();
			Later(GameObject.Find(arg), go => go.GetComponent<IRestorePaymentsListener>().OnRestoreFinished(string.Empty), receipts);
		}

		public static void GetRestoreItemNum(string arg)
		{
			Later(GameObject.Find(arg), go => go.GetComponent<IRestoreNumListener>().onRestoreNum(unfinished.Count.ToString()));
		}
	}
}
