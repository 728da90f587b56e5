using System;
using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// データ引継ぎ。 The issue button asks the server for this account's handover code, shows it and
	/// keeps it as the handover under way; the send button takes a code typed on the new device to
	/// the confirmation, which registers it.
	/// </summary>
	public class HandOverPopup : SimplePopup
	{
		[SerializeField] private UILabel handOverCodeLabel;
		[SerializeField] private UIInput handOverCodeInput;

		private void OnClickIssueButton()
		{
			Indicator.Show();
			CommunicationUtil.HandoverCode((MFRequestData result) => {
				Indicator.Stop();
				HandoverCode handoverCode;
				try {
					handoverCode = new HandoverCode(result);
				} catch (ArgumentException) {
					PopupUtil.CommunicationError(result, true, OnClickIssueButton);
					return;
				}
				handOverCodeLabel.text = handoverCode.Code;
				PlayerPrefsManager.SetExecuteHandoverCode(handoverCode.Code);
			});
		}

		private void OnClickSendButton()
		{
			string code = handOverCodeInput.value.Trim();
			if (code.Length == 0 || code.Length > Consts.CHARACTER_LIMIT_HANDOVER_CODE) { return; }
			OnCloseFinish = () => {
				ConfirmHandOverPopup popup = PopupUtil.CreatePopup<ConfirmHandOverPopup>();
				popup.HandOverCode = code;
			};
			OnClose();
		}
	}
}
