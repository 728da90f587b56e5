namespace Obnedor
{
	public class PresentListPopup : SimplePopup
	{
	}
}
