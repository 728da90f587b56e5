namespace Obnedor
{
	/// <summary>
	/// ポイント交換の結果: the crystal pieces before and after
	/// </summary>
	public class TradeCrystalPiecePopup : SimplePopup
	{
		public void UpdateView(int before, int after)
		{
			Body = string.Format("{0} → {1}", before, after);
		}
	}
}
