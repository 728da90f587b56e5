/*
 * Drives the Logo scene's first boot against a local game server. A fresh player sees an info
 * popup before the logo runs. An old save file found on disk is offered for takeover and uploaded
 * stage by stage. A server player with bought packs gets those stages restored. Server faults are
 * simulated by setting a maintenance message, which is cleared before the error popup is closed so
 * the client's retry can succeed.
 */
using System.Collections.Generic;
using System.Linq;
using Obnedor;
using Server;
using UnityEngine;
using Xunit;

namespace Shanghai.Tests
{
	// First boot on a fresh server player, taking over an old single-file save, and restoring
	// bought stages.
	public class FirstBootTests
	{
		// The old save, written by the game's own encoder: the first `cleared` stages cleared with
		// that score.
		static void WriteOldSave(int cleared, int score)
		{
			// Stages 1 to 105 each get a score and a clear flag, and the uncleared stages are
			// scored -1.
			var stages = new Dictionary<string, object>();
			for (int i = 1; i <= 105; i++)
			{
				stages["stagescore" + i] = i <= cleared ? score : -1;
				stages["stageclear" + i] = i <= cleared;
			}
			// Besides the stage data, the save carries totals, the sound switches and one purchase
			// flag, and is serialized to JSON before being written.
			var save = new Dictionary<string, object>
			{
				{ "stage_data", stages }, { "total_score", 0 }, { "bgm", 1 }, { "se", 1 },
				{ "payment", new Dictionary<string, object> { { "unlock_jp.co.obtazo.shanghai.stage001", true } } },
			};
			UserDataUtil.GetDataManager().writeBytesFromText(Application.persistentDataPath + "/savedata.dat", MiniJSON.Json.Serialize(save));
		}

		[Fact]
		public void AFreshPlayerIsToldThenTheLogoPlays()
		{
			Runtime.StartServer();
			Runtime.Boot("Logo", withServer: true);
			Assert.True(Runtime.WaitFor(() => Player.Host.Find(Runtime.Popup("SimplePopup")) != null));
			Assert.Contains("popup_info_title", Player.Host.Dump(Runtime.Popup("SimplePopup")));
			// A fresh player has no stage pack recorded as purchased.
			Assert.Equal(0, PlayerPrefsManager.GetPurchaseStage());
			// A tap that hits nothing skips nothing while the first boot runs.
			Player.Host.Send("Logo", "OnClick", null);
			Assert.False(Player.Host.Find("Logo/trademark").activeSelf);

			Player.Host.Send(Runtime.Popup("SimplePopup"), "OnClose", null);
			Player.Host.Wait(0.5f);
			Assert.True(Player.Host.Find("Logo/skipLabel").activeSelf);
			Assert.NotNull(Player.Host.Find("Logo/logoTween"));
		}

		[Fact]
		public void AnOldSaveIsTakenOverToTheServer()
		{
			GameServer server = Runtime.StartServer();
			Runtime.Boot("Logo", withServer: true);
			// The old save goes on disk after Boot and before the info popup is closed; the
			// takeover popup only appears after that close.
			WriteOldSave(3, 500);
			Assert.True(Runtime.WaitFor(() => Player.Host.Find(Runtime.Popup("SimplePopup")) != null));
			Player.Host.Send(Runtime.Popup("SimplePopup"), "OnClose", null);
			Assert.True(Runtime.WaitFor(() => Player.Host.Find(Runtime.Popup("SimpleTwoButtonPopup")) != null));
			Assert.Contains("popup_hand_over_game_data_title", Player.Host.Dump(Runtime.Popup("SimpleTwoButtonPopup")));

			// The status sent after the three stages fails once: the logo waits for the retry.
			Player.Host.Send(Runtime.Popup("SimpleTwoButtonPopup"), "OnClickLeftButton", null);
			// The fault is injected only once the server has already recorded stage 3, polling at
			// thirty steps a second.
			Assert.True(Runtime.WaitFor(() => server.Player.MaxStage == 3, step: 1f / 30));
			server.MaintenanceMessage = "back soon";
			Assert.True(Runtime.WaitFor(() => Runtime.All<SimplePopup>().Any(p => p.Title == "maintenance")));
			Player.Host.Wait(1f);
			// While the retry is pending, the skip label stays hidden even a second later.
			Assert.False(Player.Host.Find("Logo/skipLabel").activeSelf);
			server.MaintenanceMessage = null;
			Player.Host.Send(Runtime.Popup("SimplePopup"), "OnClose", null);
			Assert.True(Runtime.WaitFor(() => Player.Host.Find("Logo/skipLabel").activeSelf));
			// After the retry, the server has three stage scores, max stage 3 and three crystal
			// pieces, and stage 3 is cleared locally.
			Assert.Equal(3, server.Player.Stages[1].Count);
			Assert.Equal(3, server.Player.MaxStage);
			Assert.Equal(3, server.Player.PieceCrystal);
			Assert.True(UserDataUtil.GetDataManager().StageData.StageList[2].isCleared);
		}

		[Fact]
		public void BoughtStagesAreRestoredWithTheOldSavesRanks()
		{
			GameServer server = Runtime.StartServer();
			server.Player.InitFlg = 0;
			server.Player.PurchasedStagePacks = 1;
			Runtime.Boot("Logo", withServer: true);
			WriteOldSave(3, 4100);
			Assert.True(Runtime.WaitFor(() => Player.Host.Find(Runtime.Popup("SimplePopup")) != null));

			Assert.Contains("popup_finish_stage_restore_body", Player.Host.Dump(Runtime.Popup("SimplePopup")));
			// One bought pack gives 25 purchasable stages. The three cleared stages scored 4100
			// each add 302 experience and 3 pieces per stage: 906 and 9.
			Assert.Equal(25, PlayerPrefsManager.GetPurchaseStage());
			Assert.Equal(3, server.Player.MaxStage);
			Assert.Equal(3 * 302, server.Player.ExPoint);
			Assert.Equal(3 * 3, server.Player.PieceCrystal);
		}
	}
}
