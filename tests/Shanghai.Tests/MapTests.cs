/*
 * Seeds the server's player state through the setUp callbacks of ToMap and Game.Start before the
 * client syncs, or changes it later and pulls it with CallGetMainStatus. Each test then checks
 * what the map shows or what a tap on it leads to. Scene objects are reached by name or by
 * component type, and sphere state is read from the sphere's concrete class.
 */
using System.Linq;
using Obnedor;
using Server;
using UnityEngine;
using Xunit;

namespace Shanghai.Tests
{
	// The map, its status bar, area select, starting a stage, stamina, login bonus.
	public class MapTests
	{
		static string Log { get { return Runtime.Log.ToString(); } }

		/// <summary>
		/// Finds the sphere for a stage number and returns its component's class name, which tells
		/// the stage's state.
		/// </summary>
		static string SphereOf(int stageNum)
		{
			return Runtime.All<StageSphereBase>().First(s => s.StageData.StageNum == stageNum).GetType().Name;
		}

		[Fact]
		public void EachStageGetsTheSphereOfItsState()
		{
			Runtime.ToMap(server =>
			{
				server.Player.MaxStage = 3;
				server.Player.Stages[1] = Enumerable.Range(0, 3).Select(_ => new[] { 4200, 0, 0 }).ToList();
			});

			// With three stages cleared, stage 3 is cleared, 4 is current and 5 is inactive.
			// Stages 25 and 106 get the boss and white-hole spheres. A 4200 score ranks stage 1 at
			// 3.
			Assert.Equal("ClearStageSphere", SphereOf(3));
			Assert.Equal("CurrentStageSphere", SphereOf(4));
			Assert.Equal("DeactiveStageSphere", SphereOf(5));
			Assert.Equal("BossStageSphere", SphereOf(25));
			Assert.Equal("WhiteHoleStageSphere", SphereOf(106));
			Assert.Equal(3, UserDataUtil.GetDataManager().StageData.StageList[0].ClearedRank);
		}

		[Fact]
		public void TheStatusBarShowsTheStatusAndItsPlusRecoversStamina()
		{
			GameServer server = Runtime.ToMap(s => { s.Player.Crystal = 2; s.Player.PieceCrystal = 150; s.Player.Heart = 1; });
			string bar = Player.Host.Dump("StageSelectVer2/statusView");
			// The crystal and piece labels share one name, so each value is looked for anywhere in
			// the bar's dump.
			Assert.Contains("crystalCountLabel [UILabel] \"2\"", bar);
			Assert.Contains("crystalCountLabel [UILabel] \"150\"", bar);
			Assert.Contains("staminaCountLabel [UILabel] \"1\"", bar);

			Player.Host.Send("staminaView", "OnClickPlusButton", null);
			Player.Host.Wait(0.5f);
			Player.Host.Send(Runtime.Popup("RecoverStaminaPopup"), "OnClickLeftButton", null);
			Player.Host.Wait(1f);
			// Recovering costs one crystal and brings stamina to 5, both on the server and in the
			// bar.
			Assert.Equal(5, server.Player.Heart);
			Assert.Equal(1, server.Player.Crystal);
			Assert.Contains("staminaCountLabel [UILabel] \"5\"", Player.Host.Dump("StageSelectVer2/statusView"));
		}

		[Fact]
		public void AnOpenAreaIsChosenALockedOneRefuses()
		{
			// Area 1 finished: the next area opens (reached from the map, as bundles wait on Title).
			GameServer server = Runtime.ToMap();
			// The max stage is raised only after the map has loaded, so the main status is fetched
			// again for the client to learn of it.
			server.Player.MaxStage = 105;
			CommunicationUtil.CallGetMainStatus(null);
			Player.Host.Wait(0.5f);
			Player.Host.Send("areaNameViewJp", "OnClickAreaButton", null);
			Assert.True(Runtime.WaitFor(() => Player.Host.Scene == "AreaSelect"));

			// Area 2 is still locked and answers with a popup. Area 1 goes back to the map,
			// requests stage_info and leaves COW as the current area with 101 stages.
			Player.Host.Send("AreaIcon[2]", "OnMessage", null);
			Player.Host.Wait(0.5f);
			Assert.Contains("popup_non_select_area", Player.Host.Dump("CommonManager/popupRoot"));

			Player.Host.Send("AreaIcon[1]", "OnMessage", null);
			Assert.True(Runtime.WaitFor(() => Player.Host.Scene == "StageSelectVer2"));
			Player.Host.Wait(0.5f);
			Assert.Contains("f=stage_info", Log);
			Assert.Equal(SELECTED_AREA.COW, UserDataUtil.GetShanghaiStatus().CurrentArea);
			Assert.Equal(101, UserDataUtil.GetDataManager().StageData.StageList.Count);
		}

		[Fact]
		public void StartingAStagePaysStaminaAndHandsTheStageToTheGame()
		{
			GameServer server = Runtime.ToGame();

			Assert.Equal(4, server.Player.Heart);
			Assert.Contains("LoadLevel(\"Shanghai\")", Log);
			Assert.Equal("Shanghai", Player.Host.Scene);
			Assert.Equal(1, CommonManager.GetInstance().SelectStageData.StageNum);
		}

		[Fact]
		public void WithoutStaminaTheShortagePopupCountsDownToTheNextPoint()
		{
			// The server clock runs 1798 seconds ahead. The test expects a point back within five
			// seconds and a countdown that restarts at 30:00.
			Runtime.ToMap(server => { server.Player.Heart = 0; server.Player.Clock = () => System.DateTime.Now.AddSeconds(1798); });
			Player.Host.Click("CurrentStageSphere(Clone)");
			Player.Host.Wait(0.5f);
			Assert.NotNull(Player.Host.Find(Runtime.Popup("ShortageStaminaPopup")));
			Assert.Null(Player.Host.Find(Runtime.Popup("StageSelectPopup")));

			Assert.True(Runtime.WaitFor(() => UserDataUtil.GetShanghaiStatus().StaminaCnt == 1, 5f));
			Assert.Equal("30:00", CommonManager.GetInstance().RecoverStaminaTime);
		}

		[Fact]
		public void ClearingTheAreasLastStageBringsTheAllClearWindowAndTheArrow()
		{
			// Area 1 cleared to stage 104 on the server and in the save file; its last stage played.
			GameServer server = Game.Start(Game.Rows, status: true, stageNum: 105, rankUp: true, setUp: s =>
			{
				s.Player.MaxStage = 104;
				s.Player.Stages[1] = Enumerable.Range(0, 104).Select(_ => new[] { 4200, 0, 0 }).ToList();
			});
			// The local save is unlocked up to stage 104 to match the server, and the stage list
			// is set to area MOUSE.
			Renvotor.DebugTool.UnlockStage(1, 104);
			UserDataUtil.GetDataManager().SetStage(SELECTED_AREA.MOUSE);
			// Four pairs empty the eight-tile board.
			for (int i = 0; i < 4; i++) Game.TakePair();
			Player.Host.Wait(1.5f);
			Game.CloseClear();
			Player.Host.Wait(2f);
			Assert.Equal(105, server.Player.MaxStage);
			Assert.NotNull(Player.Host.Find(Runtime.Popup("AllClear")));
			// The area arrow stays hidden behind the all-clear window and only shows once the
			// window closes.
			Assert.False(Player.Host.Find("StageSelectVer2/areaArrow").activeSelf);

			Player.Host.Click(Runtime.Popup("AllClear") + "/closeButton");
			Player.Host.Wait(1f);
			Assert.Null(Player.Host.Find(Runtime.Popup("AllClear")));
			Assert.True(Player.Host.Find("StageSelectVer2/areaArrow").activeSelf);
		}

		[Fact]
		public void TheLoginBonusIsDrawnOnceADay()
		{
			GameServer server = Runtime.ToMap(loginBonus: true);
			Assert.NotNull(Player.Host.Find(Runtime.Popup("LoginBonusPopup")));
			int pieces = server.Player.PieceCrystal, crystals = server.Player.Crystal;
			Assert.True(pieces > 0 || crystals > 0);

			Player.Host.Send("haiArray", "FinishShowArray", null);
			Player.Host.Click("hai1");
			Player.Host.Send("hai1", "FinishSelectHaiAnimation", null);
			Player.Host.Wait(1f);
			// Picking a tile hands the drawn pieces to the local status.
			Assert.Equal(pieces, UserDataUtil.GetShanghaiStatus().CrystalPieceCnt);

			var again = new LoginBonusManager();
			UserDataUtil.GetShanghaiStatus().LoginBonus = true;
			// A second check on the same day draws nothing new, and the popup shows 4150 instead.
			again.Check();
			Player.Host.Wait(1f);
			Assert.Equal(pieces, server.Player.PieceCrystal);
			Assert.Contains("4150", Player.Host.Dump("CommonManager/popupRoot"));

			// The fifth day in a row adds 30 pieces, shown from the server's count before them.
			Player.Host.Send(Runtime.Popup("LoginBonusPopup"), "OnClose", null);
			// A bonus yesterday and a four-day run make today the fifth day.
			server.Player.BonusDay = server.Player.Clock().Date.AddDays(-1);
			server.Player.BonusDays = 4;
			UserDataUtil.GetShanghaiStatus().LoginBonus = true;
			again.Check();
			Player.Host.Wait(1f);
			Assert.Equal(5, server.Player.BonusDays);
			Player.Host.Send(Runtime.Popup("LoginBonusPopup"), "FinishSelectHaiAnimation", null);
			Player.Host.Wait(1f);
			string shown = Player.Host.Dump(Runtime.Popup("ContinueLoginBonusPopup"));
			// The before value is the server's count minus the 30 added pieces, followed by the
			// after view.
			Assert.Contains("\"×" + (server.Player.PieceCrystal - 30) + "\"\n  afterItemView", shown);
			Assert.Contains("\"×" + server.Player.PieceCrystal + "\"", shown);
			Assert.Equal(server.Player.PieceCrystal, UserDataUtil.GetShanghaiStatus().CrystalPieceCnt);
		}
	}
}
