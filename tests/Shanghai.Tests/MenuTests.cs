/*
 * Opens the common menu from Title or the map by sending its handlers. It checks that the music
 * switch holds on the next start, that exit asks for confirmation, and that the 3D switch drops
 * the additive background scene. The debug and old stage list scenes are booted directly against a
 * local server.
 */
using System.Linq;
using Obnedor;
using Server;
using UnityEngine;
using Xunit;

namespace Shanghai.Tests
{
	// The options menu and its 3D switch, and the developer's scenes.
	public class MenuTests
	{
		/// <summary>
		/// Sends a handler to a menu object and waits half a second for the popup or change it
		/// causes.
		/// </summary>
		static void Menu(string path, string handler)
		{
			Player.Host.Send(path, handler, null);
			Player.Host.Wait(0.5f);
		}

		[Fact]
		public void TheMenuMutesMusicForTheNextStartAndExitsThroughTheScene()
		{
			GameServer server = Runtime.ToTitle();
			Menu("Title/commonMenuButton", "OnClickButton");
			Menu("CommonMenu(Clone)", "OnClickBGMButton");
			Assert.Equal("common_menu_bgm_off", Player.Host.Find("CommonManager/popupRoot/CommonMenu(Clone)/contents/bgmButton").GetComponent<UISprite>().spriteName);

			// Restarting on the same server shows the muted setting was kept.
			Runtime.ToTitle(running: server);
			Assert.Contains("[BGM] Title (loop) muted", Runtime.Log.ToString());
			Menu("Title/commonMenuButton", "OnClickButton");
			Menu("CommonMenu(Clone)", "OnClickExitButton");
			Assert.Contains(Runtime.All<SimplePopup>(), p => p.Title == "popup_confirm_exit_title");
		}

		[Fact]
		public void With3dSwitchedOffTheNextStageHasAFlatBackground()
		{
			Runtime.ToMap();
			Menu("StageSelectVer2/commonMenuButton", "OnClickButton");
			Menu("changeBackgroundButton", "OnClickChangeBackgroundButton");
			// The background button turns the 3D view off in the shared options.
			Assert.False(OptionManager.Instance.Is3dView);
			Menu("CommonMenu(Clone)", "OnClickCloseButton");

			Player.Host.Click("CurrentStageSphere(Clone)");
			Player.Host.Wait(0.5f);
			Player.Host.Send(Runtime.Popup("StageSelectPopup"), "OnClickLeftButton", null);
			Assert.True(Runtime.WaitFor(() => Game.Scene != null && Game.Scene.sm.haiList.Count > 0));
			Assert.DoesNotContain("LoadLevelAdditive", Runtime.Log.ToString());
		}

		[Fact]
		public void TheDebugSceneSendsEachRequestAndLogsTheAnswer()
		{
			Runtime.StartServer();
			Runtime.Boot("Debug", withServer: true);
			Menu("Debug", "HandoverCode");
			// The log must show a handover_code response carrying an eight-character code of
			// capitals and digits.
			Assert.Matches("Response\\[handover_code\\]: .*\"handover_code\":\"[A-Z0-9]{8}\"", Runtime.Log.ToString());
		}

		[Fact]
		public void TheOldStageListStartsAGameOnTheChosenLayout()
		{
			Runtime.StartServer();
			Runtime.Boot("OldVersionStageSelect", withServer: true);
			Player.Host.Wait(0.5f);
			// Column 3 holds the 48-tile layout, and clicking it starts a game with exactly that
			// many tiles.
			Assert.Equal("[048]layout048", Runtime.Text("OldVersionStageSelect/column[3]/label"));
			Menu("OldVersionStageSelect/column[3]", "OnMyClick");
			Assert.True(Runtime.WaitFor(() => Game.Scene != null && Game.Scene.sm.haiList.Count > 0));
			Assert.Equal(48, Game.Scene.sm.haiList.Count);
		}
	}
}
