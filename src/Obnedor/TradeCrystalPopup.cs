namespace Obnedor
{
	public class TradeCrystalPopup : SimplePopup
	{
	}
}
