namespace Obnedor
{
	/// <summary>
	/// 購入完了: the crystals before and after
	/// </summary>
	public class PurchaseCompletePopup : SimplePopup
	{
		public void UpdateView(int before, int after)
		{
			Body = string.Format("{0} → {1}", before, after);
		}
	}
}
