// Stand-in for the developer's native framework bridge (Obnedor.MobaFramework). The API host comes
// from the setting SHANGHAI_SERVER (e.g. http://127.0.0.1:5080/nsh); without it no base URL is
// obtained and requests fail with the game's own not-connected error. SSL exceptions and headers are
// not needed here. The store part knows a few crystal products and answers every purchase as not
// paid and every restore as empty, a frame later, as the native side does; only a test's own call
// may make it answer paid.
using System;
using System.Collections;
using System.Linq;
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

		public static string MakeHeaders()
		{
			return null;
		}

		public static void Destroy()
		{
		}

		// ---- store ----

		static readonly FWProductInfo[] products =
		{
			Product("crystal_1", "1", "120"),
			Product("crystal_8", "8", "840"),
			Product("crystal_20", "20", "1800"),
		};

		// Set by a test only: the store then answers a purchase as paid.
		internal static bool answerPaid;

		static FWProductInfo Product(string id, string crystals, string price)
		{
			return new FWProductInfo { productId = id, title = crystals + " crystals", description = crystals + " crystals", price = price, priceLocale = "¥" };
		}

		// The native side answers through the listener object a frame later.
		static void Later(GameObject listener, Action<GameObject> answer)
		{
			if (listener == null) return;
			listener.GetComponent<MonoBehaviour>().StartCoroutine(Answer(listener, answer));
		}

		static IEnumerator Answer(GameObject listener, Action<GameObject> answer)
		{
			yield return null;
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
			});
			return true;
		}

		public static void RestorePayments(string arg)
		{
			Later(GameObject.Find(arg), go => go.GetComponent<IRestorePaymentsListener>().OnRestoreFinished(string.Empty));
		}

		public static void GetRestoreItemNum(string arg)
		{
			Later(GameObject.Find(arg), go => go.GetComponent<IRestoreNumListener>().onRestoreNum("0"));
		}
	}
}
