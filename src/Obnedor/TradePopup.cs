using System.Collections.Generic;
using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// クリスタルのかけらをクリスタルへ変換するポップアップ (from the clear result). The left button
	/// turns 100 pieces into one crystal, sent as the new totals; with fewer pieces it only says so.
	/// </summary>
	public class TradePopup : SimpleTwoButtonPopup
	{
		[SerializeField] private UILabel crystalLabel;
		[SerializeField] private UILabel crystalPieceLabel;

		private bool isPushButton = false;

		protected override void Start()
		{
			base.Start();
			UpdateView();
		}

		private void UpdateView()
		{
			ShanghaiStatus status = UserDataUtil.GetShanghaiStatus();
			crystalLabel.text = status.CrystalCnt.ToString();
			crystalPieceLabel.text = status.CrystalPieceCnt.ToString();
		}

		public override void OnClickLeftButton()
		{
			if (isPushButton) { return; }
			ShanghaiStatus status = UserDataUtil.GetShanghaiStatus();
			if (status.CrystalPieceCnt < Consts.NEED_CRYSTAL_PIECE_COUNT) {
				Body = Localization.Get("popup_shortage_crystal_piece_body");
				return;
			}
			isPushButton = true;
			var param = new Dictionary<string, object> {
				{ "crystal_free", status.CrystalCnt + 1 },
				{ "piece_crystal", status.CrystalPieceCnt - Consts.NEED_CRYSTAL_PIECE_COUNT }
			};
			SendStatusChange(param, () => {
				UpdateView();
				base.OnClickLeftButton();
			}, () => { isPushButton = false; });
		}
	}
}
