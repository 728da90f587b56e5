/*
 * Plays the boss stage, the black-hole daily stage and the mini game end to end. Clear takes pairs
 * until no tile is alive or fewer than two are takeable, so it stops on a deadlock instead of
 * looping. Assertions read the scene, the BlackHoleManager held by CommonManager, popup dumps and
 * the runtime log, where scene loads appear as LoadLevel lines. Waits are long because round
 * changes, clears and scene loads run on timed sequences.
 */
using System.Linq;
using Obnedor;
using Server;
using ShanghaiLib;
using UnityEngine;
using Xunit;

namespace Shanghai.Tests
{
	// Boss stages and their story, the black-hole daily stage, the mini game.
	public class SpecialStageTests
	{
		/// <summary>
		/// Read on each use, so it includes everything logged so far.
		/// </summary>
		static string Log { get { return Runtime.Log.ToString(); } }

		// Takes pairs until the board is empty.
		static void Clear()
		{
			while (Game.Scene.sm.getAliveHaiCount() > 0 && Game.Scene.sm.getGettbleHaiList().Length > 1) Game.TakePair();
		}

		[Fact]
		public void ABossIsFoughtRoundByRoundThenItsStoryIsTold()
		{
			// Twenty-four entries of {1, 0, 0} with MaxStage 24 make the boss sphere selectable.
			GameServer server = Runtime.ToMap(s => { s.Player.MaxStage = 24; s.Player.Stages[1] = Enumerable.Range(0, 24).Select(_ => new[] { 1, 0, 0 }).ToList(); });
			Player.Host.Click("StageSelectVer2/constellationRoots[0]/BossStageSphere(Clone)");
			Player.Host.Wait(0.5f);
			Player.Host.Send(Runtime.Popup("StageSelectPopup"), "OnClickLeftButton", null);
			Assert.True(Runtime.WaitFor(() => Player.Host.Scene == "Shanghai"));
			Player.Host.Wait(2f);
			Assert.NotNull(Player.Host.Find(Runtime.Popup("DescriptionBossBattlePopup")));

			Player.Host.Send(Runtime.Popup("DescriptionBossBattlePopup"), "OnClose", null);
			Player.Host.Wait(3f);
			// The round label reads 1/3, 2/3, then 3/3, and each cleared board gets eight seconds
			// before the next round shows.
			for (int round = 1; round <= 3; round++)
			{
				Assert.Equal(round + "/3", Runtime.Text("Shanghai/DrawRankUpLabel"));
				Clear();
				Player.Host.Wait(8f);
			}
			Assert.NotNull(Player.Host.Find(Runtime.Popup("BossStageClearPopup")));
			// Clearing the third round moves MaxStage from 24 to 25.
			Assert.Equal(25, server.Player.MaxStage);

			// The clear popup is given time to settle before its story button is sent.
			Player.Host.Wait(1.5f);
			Player.Host.Send(Runtime.Popup("BossStageClearPopup"), "OnClickStoryButton", null);
			Player.Host.Wait(0.5f);
			string story = Player.Host.Dump(Runtime.Popup("StoryPopup"));
			// The story dump is checked for the area key, the story key and the boss animation
			// component.
			Assert.Contains("\"area_aries\"", story);
			Assert.Contains("\"story_01_025\"", story);
			Assert.Contains("HydraAnimation", story);
		}

		[Fact]
		public void TheBlackHoleStageIsTheDaysOwnAndItsClearShowsOnTheMap()
		{
			Runtime.ToMap();
			CommonManager commonManager = CommonManager.GetInstance();
			BlackHoleManager bh = commonManager.bhManager;
			// As the later asserts show, BlackHole reads 1 on the map, 2 while the stage is played
			// and 0 after its clear.
			Assert.Equal(1, bh.BlackHole);
			Assert.True(Player.Host.Find("StageSelectVer2/bhPanel").activeSelf);
			// Stage number and stacking count are kept to prove that coming back the same day
			// rebuilds the same stage.
			int stageNum = bh.BlackHoleStageData.StageNum, stacking = bh.BlackHoleStageData.StackingCount;

			// The first time the how-to comes first, and closing it opens the selection.
			Player.Host.Send("StageSelectVer2", "OnClickBlackHole", null);
			Player.Host.Wait(0.5f);
			Player.Host.Send(Runtime.Popup("StageBHHowtoWindow"), "InfoEnd", null);
			Player.Host.Wait(0.5f);
			Assert.NotNull(Player.Host.Find(Runtime.Popup("BlackholeSelectWindow")));
			Player.Host.Send(Runtime.Popup("BlackholeSelectWindow"), "OnClickCloseButton", null);

			// The same day picks the same stage, the same way; now straight to the selection.
			ObnedorTools.FindObject<SceneBase>().SceneChange("StageSelectVer2");
			Player.Host.Wait(3f);
			Assert.Equal(stageNum, bh.BlackHoleStageData.StageNum);
			Assert.Equal(stacking, bh.BlackHoleStageData.StackingCount);
			Player.Host.Send("StageSelectVer2", "OnClickBlackHole", null);
			Player.Host.Wait(0.5f);
			Assert.Null(Player.Host.Find(Runtime.Popup("StageBHHowtoWindow")));

			Player.Host.Send(Runtime.Popup("BlackholeSelectWindow"), "OnClickStartButton", null);
			Assert.True(Runtime.WaitFor(() => Player.Host.Scene == "Shanghai"));
			Player.Host.Wait(4f);
			Assert.Equal(2, bh.BlackHole);
			// The black-hole background is loaded additively into the game scene.
			Assert.Contains("LoadLevelAdditive(\"ns_bg_bh_all\")", Log);
			Clear();
			Player.Host.Wait(2f);
			// Closing the clear result leads to the black-hole clear window and resets BlackHole
			// to 0.
			Game.CloseClear();
			Player.Host.Wait(1f);
			Assert.NotNull(Player.Host.Find(Runtime.Popup("StageBHClearWindow")));
			Assert.Equal(0, bh.BlackHole);
		}

		[Fact]
		public void ANewBoardAfterABlackHoleDeadlockIsStillTheBlackHole()
		{
			// Setting BlackHole to 2 on a Towers board makes a deadlock take the black-hole path.
			Game.Start(Game.Towers);
			BlackHoleManager bh = CommonManager.GetInstance().bhManager;
			bh.BlackHole = 2;
			// On each of two deadlocks in a row, the black-hole retry window replaces the deadlock
			// popup, and NewGame keeps BlackHole at 2.
			for (int board = 1; board <= 2; board++)
			{
				Game.Deadlock();
				Assert.NotNull(Player.Host.Find(Runtime.Popup("StageBHRetryWindow")));
				Assert.Null(Player.Host.Find(Runtime.Popup("DeadlockPopup")));
				Player.Host.Send(Runtime.Popup("StageBHRetryWindow"), "NewGame", null);
				Player.Host.Wait(3f);
				Assert.Equal(2, bh.BlackHole);
			}
		}

		[Fact]
		public void TheMiniGameRunsThirtySecondsFromTheFirstMatch()
		{
			// Boots straight into the mini game, and closing the first SimplePopup starts play.
			Runtime.Boot("ShanghaiMini");
			Player.Host.Wait(3f);
			Player.Host.Send(Runtime.Popup("SimplePopup"), "OnClose", null);
			Player.Host.Wait(1f);

			var mini = ObnedorTools.FindObject<ShanghaiMiniSceneManager>();
			HaiObject[] free = mini.shManager.getGettbleHaiList();
			// Picks another takeable tile with the first one's face so the two clicks match; First
			// throws if there is none.
			HaiObject second = free.First(h => h != free[0] && h.type.ID == free[0].type.ID);
			foreach (HaiObject hai in new[] { free[0], second })
			{
				// Each tile is clicked through the display object that shows it.
				Player.Host.Click("ShanghaiMini/targetPanel[0]/" + Runtime.All<HaiDisplayObject>().First(h => h.haiObject == hai).name);
			}
			// The clock starts at the first match, so after 29 seconds no result is up; two more
			// seconds pass the 30-second mark.
			Player.Host.Wait(29f);
			Assert.Null(Player.Host.Find(Runtime.Popup("SimplePopup")));
			Player.Host.Wait(2f);
			Assert.Contains("\"Game Result\"", Player.Host.Dump("CommonManager/popupRoot"));
			// A nonzero score proves the match counted.
			Assert.DoesNotContain("\"Score : 0\"", Player.Host.Dump("CommonManager/popupRoot"));

			Player.Host.Send(Runtime.Popup("SimplePopup"), "OnClose", null);
			Player.Host.Wait(1.5f);
			// Closing the result returns to the map.
			Assert.Contains("LoadLevel(\"StageSelectVer2\")", Log);
		}
	}
}
