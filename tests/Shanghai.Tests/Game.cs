using System.Linq;
using Obnedor;
using Server;
using ShanghaiLib;
using UnityEngine;

namespace Shanghai.Tests
{
	// The game scene on a stage the test makes, and taps on its tiles.
	static class Game
	{
		internal static ShanghaiSceneManager Scene { get { return ObnedorTools.FindObject<ShanghaiSceneManager>(); } }

		// Two rows of four on one layer.
		internal static readonly byte[] Rows = Layouts.Dat((0, 0, 0), (4, 0, 0), (8, 0, 0), (12, 0, 0), (0, 4, 0), (4, 4, 0), (8, 4, 0), (12, 4, 0));

		// Two towers of two and a free pair beside them.
		internal static readonly byte[] Towers = Layouts.Dat((0, 0, 0), (0, 0, 1), (8, 0, 0), (8, 0, 1), (16, 0, 0), (24, 0, 0));

		// On the Towers board: the towers' tops made not to match, then the free pair taken; returns
		// the tiles.
		internal static HaiObject[] Deadlock()
		{
			HaiObject[] tiles = Scene.sm.haiList.ToArray();
			var a = new HaiType(HaiTypeCategory.WAN, 1);
			var b = new HaiType(HaiTypeCategory.WAN, 2);
			var c = new HaiType(HaiTypeCategory.WAN, 3);
			tiles[0].type = b; tiles[1].type = a; tiles[2].type = a; tiles[3].type = b; tiles[4].type = c; tiles[5].type = c;
			Tap(tiles[4]);
			Tap(tiles[5]);
			Player.Host.Wait(2f);
			return tiles;
		}

		// The game scene on a stage of that layout, its tiles shown; with status, the player's
		// status loaded from the server first, as the map would have it.
		internal static GameServer Start(byte[] layout, bool keepData = false, bool usePiece = false, bool status = false, System.Action<GameServer> setUp = null, int stageNum = 1, bool rankUp = false)
		{
			GameServer server = Runtime.StartServer();
			setUp?.Invoke(server);
			Runtime.Boot("Shanghai", withServer: true, keepData: keepData);
			var stage = new StageDataColumn { StageNum = stageNum, DatFile = new TextAsset(layout) { name = "test" }, RandomNum = 1, StageLevel = 1, isRankUp = rankUp };
			CommonManager commonManager = CommonManager.GetInstance();
			if (status) CommunicationUtil.CallGetMainStatus(null);
			commonManager.nextSceneParm[NextSceneParamKey.StageLevelParam] = stage;
			commonManager.nextSceneParm[NextSceneParamKey.StageData] = new StageInfo.StageData(0, 0, 0);
			commonManager.nextSceneParm[NextSceneParamKey.UsePiece] = usePiece;
			Player.Host.Wait(3f);
			return server;
		}

		internal static void Tap(HaiObject hai)
		{
			Player.Host.Click("Shanghai/targetPanel/" + Scene.hdoList.First(h => h.haiObject == hai).name);
		}

		// Takes a free pair, the one of the lowest pair id; returns it.
		internal static HaiObject[] TakePair()
		{
			HaiObject[] free = Scene.sm.getGettbleHaiList().OrderBy(h => h.pairID).ToArray();
			HaiObject[] pair = { free[0], free.First(h => h != free[0] && h.type.ID == free[0].type.ID) };
			Tap(pair[0]);
			Tap(pair[1]);
			Player.Host.Wait(0.2f);
			return pair;
		}

		// Closes the clear popup and the result popup, and waits for the map.
		internal static void CloseClear()
		{
			Player.Host.Send(Runtime.Popup("NormalStageClearPopup"), "OnClose", null);
			Player.Host.Wait(0.5f);
			Player.Host.Send(Runtime.Popup("ClearResultPopup"), "OnClose", null);
			Player.Host.Send(Runtime.Popup("ClearResultPopup"), "OnClose", null);
			Xunit.Assert.True(Runtime.WaitFor(() => Player.Host.Scene == "StageSelectVer2"));
		}

		internal static int Score { get { return int.Parse(Runtime.Text("Shanghai/ScoreLabel")); } }

		// Whether the popup of that class is open with that child view shown.
		internal static bool Shows(string popup, string view)
		{
			GameObject go = Player.Host.Find(Runtime.Popup(popup) + "/" + view);
			return go != null && go.activeSelf;
		}
	}
}
