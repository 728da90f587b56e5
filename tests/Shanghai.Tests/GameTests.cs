/*
 * Plays the game scene on tiny layouts through Game helpers that start a stage and tap free pairs.
 * It then checks scoring, hints, undo, deadlock, giving up and pausing mid-game. The scoring test
 * recomputes the expected score on its own from each taken pair's category and face, so any change
 * to the scoring rule must be mirrored in that loop. Rows is the eight-tile layout most tests
 * share, and Towers is the board Deadlock drives into a dead end.
 */
using System.IO;
using System.Linq;
using Obnedor;
using Server;
using ShanghaiLib;
using UnityEngine;
using Xunit;

namespace Shanghai.Tests
{
	// The game scene on small layouts, played by taps on free tiles.
	public class GameTests
	{
		static string Log { get { return Runtime.Log.ToString(); } }
		static ShanghaiSceneManager Scene { get { return Game.Scene; } }
		static readonly byte[] Rows = Game.Rows;

		[Fact]
		public void AStageIsPlayedToTheClearScoredAndReported()
		{
			GameServer server = Game.Start(Rows);
			Assert.Equal(8, Scene.hdoList.Count);
			Assert.All(Scene.hdoList, h => Assert.StartsWith("pai_c_0", h.sprite.spriteName));
			Assert.Contains("LoadLevelAdditive(\"ns_bg_a_all\")", Log);
			// Tapping the second tile must select nothing, so it cannot be free on this layout.
			Game.Tap(Scene.sm.haiList[1]);
			Assert.Null(Scene.selectedHaiObject);

			int expected = 0, count = 0, combo = 1;
			ushort lastCategory = 0;
			uint lastType = 0;
			for (int i = 0; i < 4; i++)
			{
				HaiObject[] pair = Game.TakePair();
				ushort category = (ushort)pair[0].type.Category;
				// Points per tile by category: 9 for categories 7 and 8, 7 for 4 to 6, and 5 for
				// the rest.
				int mag = category == 7 || category == 8 ? 9 : category >= 4 && category <= 6 ? 7 : 5;
				// The combo grows while consecutive pairs share a category and falls back to 1
				// otherwise.
				combo = category == lastCategory ? combo + 1 : 1;
				lastCategory = category;
				count++;
				// Each take scores points times the running take count times the combo, plus 50
				// when the face repeats the last one. For example, two category-2 takes in a row
				// give 5·1·1 + 5·2·2 = 25, or 75 if their faces match.
				expected += mag * count * combo + (pair[0].type.ID == lastType ? 50 : 0);
				lastType = pair[0].type.ID;
				Assert.False(pair[0].isAlive || pair[1].isAlive);
			}
			Assert.Equal(expected, Game.Score);

			Player.Host.Wait(1.5f);
			// After 1.5 seconds no clear animation remains, the clear popup is up, and the score
			// has reached the server as stage 1's first entry.
			Assert.Empty(Runtime.All<SpriteAnimationOnComplete>());
			Assert.NotNull(Player.Host.Find(Runtime.Popup("NormalStageClearPopup")));
			Assert.Equal(expected, server.Player.Stages[1][0][0]);
			Assert.Equal(1, server.Player.MaxStage);
			Assert.True(UserDataUtil.GetDataManager().StageData.StageList[0].isCleared);

			Game.CloseClear();

			// The map plays the clear: stage 1's sphere turns cleared and the next one current.
			Player.Host.Wait(4f);
			// Four seconds into the map, stage 1's sphere has turned cleared, the touch prompt is
			// showing and the blocker has been lifted.
			Assert.Equal("ClearStageSphere", Runtime.All<StageSphereBase>().First(sphere => sphere.StageData.StageNum == 1).GetType().Name);
			Assert.True(Player.Host.Find("StageSelectVer2/goTouchHere").activeSelf);
			Assert.False(Player.Host.Find("StageSelectVer2/touchBlocker").activeSelf);
		}

		[Fact]
		public void RanksFollowTheTileCount()
		{
			// The score needed for a rank depends on the tile count. With 48 tiles rank 2 starts
			// at 3000, while 8 tiles still rank 1 at 24999, and 108 tiles allow at most 15000.
			Assert.Equal(1, ShLib.CheckRank(48, 2999));
			Assert.Equal(2, ShLib.CheckRank(48, 3000));
			Assert.Equal(3, ShLib.CheckRank(72, 8500));
			Assert.Equal(2, ShLib.CheckRank(108, 14999));
			Assert.Equal(1, ShLib.CheckRank(8, 24999));
			Assert.Equal(3, ShLib.CheckRank(144, 30000));
			Assert.Equal(15000, ShLib.CheckMaxScore(108, false));
		}

		[Fact]
		public void WithoutThe3dOptionTheBoardHasTheFlatBackground()
		{
			Runtime.StartServer();
			Runtime.Boot("TheFirstDownload", withServer: true);
			// The 3D option is turned off after boot and before the stage starts.
			OptionManager.Instance.Is3dView = false;
			Game.Start(Rows, keepData: true);
			Assert.DoesNotContain("LoadLevelAdditive", Log);
			Assert.NotNull(Player.Host.Find("Shanghai/background").GetComponent<UITexture>().mainTexture);
			// All eight tiles are fully opaque on the flat board.
			Assert.Equal(8, Scene.hdoList.Count(h => h.alpha == 1f));
		}

		[Fact]
		public void HintMarksATakeablePairAndCountsDown()
		{
			Game.Start(Rows);
			Player.Host.Send("Shanghai", "UpdateHintState", null);
			HaiDisplayObject[] hinted = Scene.hdoList.Where(h => h.isHint).ToArray();

			// After one hint the count is 2. Every marked tile has the same face and is gettable.
			Assert.Equal(2, Scene.HintCount);
			Assert.True(hinted.Length >= 2);
			Assert.Single(hinted.Select(h => h.haiObject.type.ID).Distinct());
			Assert.All(hinted, h => Assert.Contains(h.haiObject, Scene.sm.getGettbleHaiList()));
		}

		[Fact]
		public void UndoPutsThePairBackAndTakesItsScoreOff()
		{
			Game.Start(Rows);
			HaiObject[] pair = Game.TakePair();
			Assert.True(Game.Score > 0);

			Player.Host.Send("Shanghai", "UndoLastMinuteGetHai", null);
			Assert.True(pair[0].isAlive && pair[1].isAlive);
			Assert.Equal(0, Game.Score);
			// One undo leaves the undo count at 2.
			Assert.Equal(2, Scene.UndoCount);
		}

		[Fact]
		public void ADeadlockOpensItsPopupAndUndoGoesBack()
		{
			Game.Start(Game.Towers);
			// Once Deadlock has run, the popup's undo must revive tiles[4] and tiles[5] and clear
			// the deadlock flag without logging an exception.
			HaiObject[] tiles = Game.Deadlock();
			Assert.True(Scene.IsDeadlocked);
			Assert.NotNull(Player.Host.Find(Runtime.Popup("DeadlockPopup")));

			Player.Host.Send(Runtime.Popup("DeadlockPopup"), "OnClickUndoButton", null);
			Player.Host.Wait(1f);
			Assert.True(tiles[4].isAlive && tiles[5].isAlive);
			Assert.False(Scene.IsDeadlocked);
			Assert.DoesNotContain("Exception", Log);
		}

		[Fact]
		public void GivingUpReturnsToTheMapWhichOffersTheStageAgain()
		{
			GameServer server = Runtime.ToGame();

			Player.Host.Send("Shanghai", "OnClickExitButton", null);
			Player.Host.Wait(0.5f);
			Player.Host.Send(Runtime.Popup("GiveUpPopup"), "OnClickGiveUpButton", null);
			Assert.True(Runtime.WaitFor(() => Player.Host.Scene == "StageSelectVer2"));
			Player.Host.Wait(1f);
			Assert.NotNull(Player.Host.Find(Runtime.Popup("StageSelectPopup")));
			// Giving up does not return the heart paid to start, so the server still has 4.
			Assert.Equal(4, server.Player.Heart);
		}

		[Fact]
		public void APopupFreezesTheBoardAndPauseSavesItForTheNextStart()
		{
			GameServer server = Runtime.ToGame();
			HaiObject[] taken = Game.TakePair();
			int score = Game.Score;
			uint[] faces = Scene.sm.haiList.Select(h => h.type.ID).ToArray();

			Player.Host.Send("Shanghai", "OnClickExitButton", null);
			Player.Host.Wait(1f);
			// With the exit popup open, the timer text is unchanged two seconds later and every
			// living tile has isFuse set.
			string time = Runtime.Text("Shanghai/gameTime");
			Player.Host.Wait(2f);
			Assert.Equal(time, Runtime.Text("Shanghai/gameTime"));
			Assert.All(Scene.hdoList.Where(h => h.haiObject.isAlive), h => Assert.True(h.isFuse));

			// Pausing the app writes continue.dat, which the title's tap on the next start offers
			// to resume.
			Player.Host.Pause(true);
			Assert.True(File.Exists(Application.persistentDataPath + "/continue.dat"));

			// The next start: the title's tap offers the saved game, and it comes back as it was.
			Runtime.ToTitle(running: server);
			Player.Host.Send("Title", "OnClickDisplay", null);
			Player.Host.Wait(0.5f);
			Player.Host.Send(Runtime.Popup("ConfirmRestartGamePopup"), "OnClickLeftButton", null);
			Assert.True(Runtime.WaitFor(() => Player.Host.Scene == "Shanghai"));
			Player.Host.Wait(3f);

			// The resumed board has the same faces, only the taken pair dead and the same score,
			// and the continue data has been consumed.
			Assert.Equal(faces, Scene.sm.haiList.Select(h => h.type.ID).ToArray());
			Assert.Equal(new[] { taken[0].id, taken[1].id }, Scene.sm.haiList.Where(h => !h.isAlive).Select(h => h.id).OrderBy(i => i).ToArray());
			Assert.Equal(score, Game.Score);
			Assert.Null(UserDataUtil.GetDataManager().ContinueJson);
		}
	}
}
