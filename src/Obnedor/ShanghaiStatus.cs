/*
 * Holds the player's main status. SetMainStatus copies a MainStatus response into the properties,
 * derives the area open counter, and then configures the stamina recovery timer from the stamina
 * count it has just set. The current area, area open counter and area clear flag are read and
 * written through PlayerPrefsManager on each access, while the other properties live only in this
 * object.
 */
using Obnedor;
using System;
using UnityEngine;

namespace Obnedor
{
	public class ShanghaiStatus
	{
		public ShanghaiStatus()
		{
		}

		public int MemberId { get; private set; }

		public int StaminaCnt { get; set; }

		public int StaminaTime { get; set; }

		public int CrystalCnt { get; set; }

		public int CrystalPieceCnt { get; set; }

		public int InvitedCount { get; set; }

		public int LevelPoint { get; set; }

		public int ShPoint { get; set; }

		public int MaxArea { get; set; }

		public int MaxStage { get; set; }

		public bool InviteFlag { get; set; }

		public bool InitFlg { get; set; }

		public bool UsePiece { get; set; }

		public string InviteCode { get; set; }

		public SELECTED_AREA CurrentArea
		{
			get { return PlayerPrefsManager.GetCurrentArea(); }
			set { PlayerPrefsManager.SetCurrentArea(value); }
		}

		public int AreaOpenCounter
		{
			get { return PlayerPrefsManager.GetAreaOpenCounter(); }
			set { PlayerPrefsManager.SetAreaOpenCounter(value); }
		}

		public bool AreaClearFlg
		{
			get { return PlayerPrefsManager.IsClearedArea(); }
			set { PlayerPrefsManager.SetClearedArea(value); }
		}

		public bool AllAreaClearFlg { get; set; }

		public bool NewList { get; set; }

		public bool LoginBonus { get; set; }

		public void Init()
		{
			// Resets only the three PlayerPrefsManager-backed values; the in-memory properties
			// keep their values.
			CurrentArea = SELECTED_AREA.MOUSE;
			AreaClearFlg = false;
			AreaOpenCounter = 0;
		}

		/**
		 * メインステータス登録
		 */
		public void SetMainStatus(MainStatus mainStatus)
		{
			AreaOpenCounter = CalcAreaOpenCounter(mainStatus);

			MemberId = mainStatus.Member;
			CrystalCnt = mainStatus.Crystal;
			CrystalPieceCnt = mainStatus.PieceCrystal;
			InitFlg = (mainStatus.InitFlg == 1);
			InviteCode = mainStatus.InviteCode;
			InvitedCount = mainStatus.InvitedCount;
			InviteFlag = (mainStatus.Invitee == 0) ? false : true;
			LevelPoint = mainStatus.ExPoint;
			MaxArea = mainStatus.MaxArea;
			MaxStage = mainStatus.MaxStage;
			StaminaCnt = mainStatus.Heart;
			StaminaTime = mainStatus.NextHeartRemainingTime;
			NewList = (mainStatus.NewList == 1);
			LoginBonus = (mainStatus.Loginbonus == 1);
			UsePiece = (mainStatus.UsePiece == 1);

			// Must run after StaminaCnt is assigned above, because it decides the timer from that
			// value.
			SettingStaminaRemainingTimer(mainStatus);
		}

		/**
		 * エリア開放カウンター
		 */
		private int CalcAreaOpenCounter(MainStatus mainStatus)
		{
			var counter = 0;

			var val = 0;
			// Area 1 needs its extra stages added to the stage count that marks it complete.
			if (mainStatus.MaxArea == 1)
			{
				val = Consts.EXTRA_MOUSE_AREA_STAGE_COUNT;
			}

			// Each area below the highest counts once, e.g. MaxArea 3 gives 2, or 3 if MaxStage
			// equals the completion count.
			counter = Mathf.Max(mainStatus.MaxArea - 1, 0);

			if (mainStatus.MaxStage == Consts.AREA_STAGE_COUNT + val)
			{
				counter += 1;
			}

			return counter;
		}

		/**
		 * ライフ回復残り時間の設定
		 */
		private void SettingStaminaRemainingTimer(MainStatus mainStatus)
		{
			var commonManager = CommonManager.GetInstance();

			commonManager.CurrentTimeManager.CurrentTime = mainStatus.LastLoginTime;

			// The current time is first set from the last login time; then, below 5 stamina the
			// recovery timer runs, and at 5 or more it is stopped.
			if (StaminaCnt < 5)
			{
				commonManager.SetRecoverStaminaTimer();
			}
			else
			{
				commonManager.StopRecoverStaminaTimer();
			}
		}

		/**
		 * 引き継ぎ中か判定する
		 */
		public bool IsHandOvering()
		{
			var executeHandoverCode = PlayerPrefsManager.GetExecuteHandoverCode();
			return !String.IsNullOrEmpty(executeHandoverCode);
		}
		
	}
}
