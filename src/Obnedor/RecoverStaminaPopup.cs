using System.Collections.Generic;
using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// スタミナ回復ポップアップ。 The left button spends one crystal to recover stamina and then
	/// closes; without a crystal it opens the shop instead.
	/// </summary>
	public class RecoverStaminaPopup : SimpleTwoButtonPopup
	{
		[SerializeField] private UILabel staminaLabel;
		[SerializeField] private UILabel crystalLabel;

		private bool isPushButton = false;

		public ShanghaiStatus ShanghaiStatus { get; set; }

		protected override void Start()
		{
			base.Start();
			UpdateView();
		}

		public void UpdateView()
		{
			staminaLabel.text = ShanghaiStatus.StaminaCnt.ToString();
			crystalLabel.text = ShanghaiStatus.CrystalCnt.ToString();
		}

		public override void OnClickLeftButton()
		{
			if (isPushButton) { return; }
			if (!UserDataUtil.IsSufficientCrystal(1)) {
				PopupUtil.CreatePopup<ShopPopup>().OnCloseFinish = UpdateView;
				return;
			}
			isPushButton = true;
			SendCrystalPayment();
		}

		private void SendCrystalPayment()
		{
			var param = new Dictionary<string, object> {
				{ "crystal_payment", 1 }
			};
			SendStatusChange(param, () => {
				UpdateView();
				base.OnClickLeftButton();
			}, () => { isPushButton = false; });
		}
	}
}
