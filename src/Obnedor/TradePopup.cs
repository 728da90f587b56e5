namespace Obnedor
{
	public class TradePopup : SimplePopup
	{
	}
}
