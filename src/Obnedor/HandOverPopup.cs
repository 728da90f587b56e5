namespace Obnedor
{
	public class HandOverPopup : SimplePopup
	{
	}
}
