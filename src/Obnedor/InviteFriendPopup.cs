using System;
using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// 友達招待。 Shows the player's invite code and how many friends used it, shares it through
	/// LINE or Twitter, and sends a friend's code once (main_invite).
	/// </summary>
	public class InviteFriendPopup : SimplePopup
	{
		[SerializeField] private UILabel inviteCodeLabel;
		[SerializeField] private UILabel invitedCountLabel;
		[SerializeField] private UIInput friendCodeInput;

		protected override void Start()
		{
			base.Start();
			UpdateView();
		}

		private void UpdateView()
		{
			ShanghaiStatus shanghaiStatus = UserDataUtil.GetShanghaiStatus();
			inviteCodeLabel.text = shanghaiStatus.InviteCode;
			invitedCountLabel.text = shanghaiStatus.InvitedCount.ToString();
			// A friend's code can be entered only once.
			friendCodeInput.gameObject.SetActive(!shanghaiStatus.InviteFlag);
		}

		private void OnClickLineButton()
		{
			OpenWebPage.Line();
		}

		private void OnClickTwitterButton()
		{
			OpenWebPage.Twitter();
		}

		private void OnClickSendButton()
		{
			string code = friendCodeInput.value.Trim();
			if (code.Length == 0) { return; }
			Indicator.Show();
			CommunicationUtil.MainInvite(code, (MFRequestData result) => {
				Indicator.Stop();
				try {
					MainStatus mainStatus = new MainStatus(result);
					UserDataUtil.GetShanghaiStatus().SetMainStatus(mainStatus);
				} catch (ArgumentException) {
					PopupUtil.CommunicationError(result, false);
					return;
				}
				UpdateView();
			});
		}
	}
}
