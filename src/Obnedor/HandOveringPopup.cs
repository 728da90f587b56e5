namespace Obnedor
{
	/// <summary>
	/// 引き継ぎ中の案内
	/// </summary>
	public class HandOveringPopup : SimplePopup
	{
		public string HandOverCode { get; set; }
	}
}
