namespace Obnedor
{
	public class InviteFriendPopup : SimplePopup
	{
	}
}
