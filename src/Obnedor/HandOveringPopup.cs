namespace Obnedor
{
	/// <summary>
	/// 引き継ぎ中の案内: the code this device's data is being handed over with
	/// </summary>
	public class HandOveringPopup : SimplePopup
	{
		public string HandOverCode
		{
			get { return Body; }
			set { Body = value; }
		}
	}
}
