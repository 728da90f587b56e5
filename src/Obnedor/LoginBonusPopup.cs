using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// ログインボーナスポップアップ。 Shows today's items and the face-down tiles; once they are
	/// shown (FinishShowArray) they flip open (FinishOpenArray) and can be picked; after the picked
	/// tile's animation (FinishSelectHaiAnimation) the hit item is marked, the status is reloaded and
	/// shown on the map, and a consecutive-days bonus, if any, follows.
	/// </summary>
	public class LoginBonusPopup : SimplePopup
	{
		[SerializeField] private ToDayItemView toDayItemView;
		[SerializeField] private LoginBonusArray haiArray;

		private MainLoginBonus mainLoginBonus;

		public MainLoginBonus MainLoginBonus
		{
			get { return mainLoginBonus; }
			set
			{
				mainLoginBonus = value;
				toDayItemView.UpdateView(value);
				haiArray.UpdateView(value);
				haiArray.SetEnable(false);
				toDayItemView.Open();
			}
		}

		public void FinishShowArray()
		{
			haiArray.OpenArray();
		}

		public void FinishOpenArray()
		{
			haiArray.SetEnable(true);
		}

		public void FinishSelectHaiAnimation()
		{
			toDayItemView.ShowHitIcon();
			// The drawn item is counted in, so the consecutive-days bonus shows the counts before
			// and after it; the reload then brings the server's counts.
			MainLoginBonus.Data hit = mainLoginBonus.GetHitData();
			ShanghaiStatus status = UserDataUtil.GetShanghaiStatus();
			if (hit.item == LoginBonusManager.ITEM_CRYSTAL_PIECE) { status.CrystalPieceCnt += hit.num; } else { status.CrystalCnt += hit.num; }
			if (mainLoginBonus.ContinueItemNum > 0) {
				ContinueLoginBonusPopup popup = PopupUtil.CreatePopup<ContinueLoginBonusPopup>();
				popup.MainLoginBonus = mainLoginBonus;
			}
			CommunicationUtil.CallGetMainStatus(() => {
				ObnedorTools.FindObject<StageSelectVer2SceneManager>().UpdateStatusView();
			});
		}
	}
}
