using System;
using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// ログインボーナス。 Check asks for the day's bonus when the status says one is waiting and
	/// opens the bonus popup. Items are named by the present item ids: 100 and 102 crystals, 101
	/// crystal pieces.
	/// </summary>
	public class LoginBonusManager
	{
		public const string ITEM_CRYSTAL_PIECE = "101";

		public void Check()
		{
			ShanghaiStatus status = UserDataUtil.GetShanghaiStatus();
			if (!status.LoginBonus) { return; }

			Indicator.Show();
			CommunicationUtil.MainLoginbonus((MFRequestData result) => {
				Indicator.Stop();
				try {
					MainLoginBonus loginBonus = new MainLoginBonus(result);
					status.LoginBonus = false;
					LoginBonusPopup popup = PopupUtil.CreatePopup<LoginBonusPopup>();
					popup.MainLoginBonus = loginBonus;
				} catch (ArgumentException) {
					PopupUtil.CommunicationError(result, false);
				}
			});
		}

		public static string GetItemName(string itemType)
		{
			return PresentUtil.GetItemName(itemType.ToInt());
		}

		public static string GetItemSpriteName(string itemType)
		{
			return itemType == ITEM_CRYSTAL_PIECE ? "icon_crystal_piece" : "icon_crystal";
		}

		/// <summary>
		/// 付与前の所持数 (the status is not reloaded yet when the bonus is shown)
		/// </summary>
		public static int GetBeforePossessionCount(string itemType)
		{
			ShanghaiStatus status = UserDataUtil.GetShanghaiStatus();
			return itemType == ITEM_CRYSTAL_PIECE ? status.CrystalPieceCnt : status.CrystalCnt;
		}
	}
}
