// Stand-in for the framework's in-app store types: the product record and the listener interfaces
// whose methods the store stand-in calls back.
namespace Obnedor
{
	public class FWProductInfo
	{
		public string productId;
		public string title;
		public string description;
		public string price;
		public string priceLocale;
	}

	public interface IProductRequestListener
	{
		void OnProductRequestSuccess(string message);
		void OnProductRequestFinished(string message);
	}

	public interface IPaymentRequestListener
	{
		void OnPaymentTransactionStateFailed(string message);
		void OnPaymentTransactionPurchasedPostRequest(string message);
	}

	public interface IRestorePaymentsListener
	{
		void OnRestoreFinished(string message);
	}

	public interface IRestorePaymentsByStoreKitListener
	{
	}

	public interface IRestoreNumListener
	{
		void onRestoreNum(string message);
	}
}
