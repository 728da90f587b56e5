using System.Collections.Generic;
using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// クリスタルをクリスタルのかけらと交換するポップアップ (from the map's "+" on pieces). The left
	/// button trades one crystal for pieces and shows the result; without a crystal it opens the
	/// shop. The map's status bar is updated after the trade.
	/// </summary>
	public class TradeCrystalPopup : SimpleTwoButtonPopup
	{
		[SerializeField] private CrystalView crystalView;
		[SerializeField] private CrystalPieceView crystalPieceView;

		private bool isPushButton = false;

		protected override void Start()
		{
			base.Start();
			UpdateView();
		}

		private void UpdateView()
		{
			ShanghaiStatus status = UserDataUtil.GetShanghaiStatus();
			crystalView.CrystalCount = status.CrystalCnt;
			crystalPieceView.CrystalPieceCount = status.CrystalPieceCnt;
		}

		public override void OnClickLeftButton()
		{
			if (isPushButton) { return; }
			if (!UserDataUtil.IsSufficientCrystal(1)) {
				ShopPopup popup = PopupUtil.CreatePopup<ShopPopup>();
				popup.IsSameClose = true;
				popup.OnCloseFinish = UpdateView;
				return;
			}
			isPushButton = true;
			SendExchangeCrystalPiece();
		}

		private void SendExchangeCrystalPiece()
		{
			ShanghaiStatus status = UserDataUtil.GetShanghaiStatus();
			int beforeCrystal = status.CrystalCnt;
			int beforePiece = status.CrystalPieceCnt;
			var param = new Dictionary<string, object> {
				{ "exchange_piece_crystal", 1 }
			};
			SendStatusChange(param, () => Close(() => {
				FinishTradeCrystalPopup.beforeCrystalCnt = beforeCrystal;
				FinishTradeCrystalPopup.beforeCrystalPieceCnt = beforePiece;
				FinishTradeCrystalPopup.afterCrystalCnt = status.CrystalCnt;
				FinishTradeCrystalPopup.afterCrystalPieceCnt = status.CrystalPieceCnt;
				PopupUtil.CreatePopup<FinishTradeCrystalPopup>();
				ObnedorTools.FindObject<StageSelectVer2SceneManager>().UpdateStatusView();
			}), () => { isPushButton = false; });
		}
	}
}
