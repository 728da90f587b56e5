/*
 * Reaches the Title scene through Runtime.ToTitle, then checks where a tap leads and which prompts
 * the flags raise. ToTitle seeds the server player and may run a second, client-side setup step
 * such as writing prefs or a saved game. Scene changes are read from the runtime log. Each ToTitle
 * call starts a fresh log, which the DoesNotContain after the third tap relies on. The help-page
 * and debug-tool tests check the server requests those buttons make.
 */
using System.IO;
using Obnedor;
using Server;
using UnityEngine;
using Xunit;

namespace Shanghai.Tests
{
	// The Title scene, its help page, news and debug tool, reached from Logo as the game reaches it.
	public class TitleTests
	{
		static string Log { get { return Runtime.Log.ToString(); } }

		[Fact]
		public void ATapGoesToTheMapToBundleLoadingOrToTheContinuePrompt()
		{
			Runtime.ToTitle();
			Player.Host.Send("Title", "OnClickDisplay", null);
			Player.Host.Wait(1f);
			Assert.Contains("LoadLevel(\"StageSelectVer2\")", Log);

			// MaxStage 25 routes the tap through bundle loading, with the map stored as the next
			// scene.
			Runtime.ToTitle(server => server.Player.MaxStage = 25);
			Player.Host.Send("Title", "OnClickDisplay", null);
			Player.Host.Wait(1f);
			Assert.Contains("LoadLevel(\"LoadAssetBundle\")", Log);
			Assert.Equal("StageSelectVer2", CommonManager.GetInstance().nextSceneParm[NextSceneParamKey.NextScene]);

			// A saved continue file makes the tap ask about resuming instead of loading the map.
			Runtime.ToTitle(null, () => UserDataUtil.GetDataManager().writeBytesFromText(
				Application.persistentDataPath + "/continue.dat", "{\"stage_num\":1}"));
			Player.Host.Send("Title", "OnClickDisplay", null);
			Player.Host.Wait(1f);
			Assert.NotNull(Player.Host.Find(Runtime.Popup("ConfirmRestartGamePopup")));
			Assert.DoesNotContain("LoadLevel(\"StageSelectVer2\")", Log);

			// Declining drops the saved game and goes on to the map.
			Player.Host.Send(Runtime.Popup("ConfirmRestartGamePopup"), "OnClose", null);
			Player.Host.Wait(1f);
			Assert.False(File.Exists(Application.persistentDataPath + "/continue.dat"));
			Assert.Contains("LoadLevel(\"StageSelectVer2\")", Log);
		}

		[Fact]
		public void PromptsFollowTheFlags()
		{
			// NewList 1 raises the new-present prompt on the title.
			Runtime.ToTitle(server => server.Player.NewList = 1);
			Assert.Contains("popup_new_present_title", Player.Host.Dump("CommonManager/popupRoot"));

			// With a new present too: the push help shows and the touches are let through.
			Runtime.ToTitle(server => server.Player.NewList = 1, () => PlayerPrefsManager.SetPushHelpFlg(true));
			string screen = Player.Host.Dump("CommonManager/popupRoot");
			Assert.Contains("popup_push_help_title", screen);
			// Showing the push help clears its flag, and the touch blocker is off so the prompt
			// can be tapped.
			Assert.False(PlayerPrefsManager.IsPushHelp());
			Assert.False(Player.Host.Find("Title/touchBlocker").activeSelf);

			// A pending handover code brings up the handover popup.
			Runtime.ToTitle(null, () => PlayerPrefsManager.SetExecuteHandoverCode("AB12CD34"));
			Assert.NotNull(Player.Host.Find(Runtime.Popup("HandOveringPopup")));

			Player.Host.Send("Title", "OnClickExitButton", null);
			Player.Host.Wait(0.5f);
			// The exit dialog's left button quits the application.
			Player.Host.Send(Runtime.Popup("SimpleTwoButtonPopup"), "OnClickLeftButton", null);
			Player.Host.Wait(0.5f);
			Assert.Contains("Application.Quit", Log);
		}

		[Fact]
		public void TheNewsShowsOnTheMarquee()
		{
			// The first news entry's message becomes the marquee text.
			Runtime.ToTitle(server => server.Player.News[0]["message"] = "Stage 106 is open");
			Assert.Contains("Stage 106 is open", Player.Host.Dump("Title/titleAnimationController/marqueeLabel"));
		}

		[Fact]
		public void TheInquiryCodeIsFetchedOnceForTheHelpPage()
		{
			// Member 42 shows in the opened page as user code U0000042.
			Runtime.ToTitle(server => server.Player.Member = 42);
			Player.Host.Send("titleButtons", "OnClickInquiryButton", null);
			Player.Host.Wait(0.5f);
			Player.Host.Send("titleButtons", "OnClickInquiryButton", null);
			Player.Host.Wait(0.5f);

			Assert.Contains("OpenURL http://www.puzzle-app.example/nsh/userguide/top.php?support_usercode=U0000042", Log);
			// Two taps make only one inquiry-code request, so the code is kept after the first
			// fetch. Splitting the log on the request name counts its occurrences.
			Assert.Equal(1, Log.Split("f=user_inquirycode").Length - 1);
		}

		[Fact]
		public void TheDebugToolAddsCrystalsOnTheServer()
		{
			GameServer server = Runtime.ToTitle(s => s.Player.Crystal = 2);
			Player.Host.Send("titleButtons", "OnClickDebugToolButton", null);
			Player.Host.Wait(0.5f);
			// The amount is typed into the input before the add button reads it, so 2 plus 10
			// gives 12 on the server and in the client status.
			Player.Host.Send("addCrystalInput", "OnInput", "10");
			Player.Host.Send(Runtime.Popup("DebugToolPopup"), "OnClickAddCrystalButton", null);
			Player.Host.Wait(0.5f);

			Assert.Equal(12, server.Player.Crystal);
			Assert.Equal(12, UserDataUtil.GetShanghaiStatus().CrystalCnt);
		}
	}
}
