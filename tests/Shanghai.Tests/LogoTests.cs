/*
 * Boots straight into Logo with a local server. It checks the order of startup requests in the
 * log, the status and news they bring back, and the two taps that lead to Title. It also checks
 * that a server which starts late is picked up when the error popup is closed.
 */
using System.IO;
using Obnedor;
using Server;
using UnityEngine;
using Xunit;

namespace Shanghai.Tests
{
	// The Logo scene syncs with the server, plays the logo and the trademark, and goes to Title.
	public class LogoTests
	{
		[Fact]
		public void LogoSyncsThenTapsSkipToTitle()
		{
			GameServer server = Runtime.StartServer();
			server.Player.InitFlg = 0;
			server.Player.Crystal = 3;
			Runtime.Boot("Logo", withServer: true);
			Player.Host.Wait(0.5f);

			string log = Runtime.Log.ToString();
			// main_status must be requested before stage_restore, and stage_info before main_news.
			Assert.True(log.IndexOf("f=main_status") < log.IndexOf("f=stage_restore"));
			Assert.True(log.IndexOf("f=stage_info") < log.IndexOf("f=main_news"));
			Assert.Equal(3, UserDataUtil.GetShanghaiStatus().CrystalCnt);
			Assert.Equal(0, PlayerPrefsManager.GetPurchaseStage());
			Assert.True(File.Exists(Application.persistentDataPath + "/savedata_mouse.dat"));
			Assert.Equal("Thank you for playing.", UserDataUtil.GetDataManager().MainNews.NewsList[0].Message);

			// The first tap moves on to the trademark, and the second leads to loading Title.
			Player.Host.Click(null);
			Assert.True(Player.Host.Find("Logo/trademark").activeSelf);
			Player.Host.Click(null);
			Player.Host.Wait(1f);
			Assert.Contains("LoadLevel(\"Title\")", Runtime.Log.ToString());
		}

		[Fact]
		public void WhileTheServerIsAwayTheErrorPopupResendsOnceItIsBack()
		{
			Runtime.StartServer();
			Runtime.StopServer();
			Runtime.Boot("Logo", withServer: true);
			Player.Host.Wait(5f);
			Assert.Contains("error_network_connection", Player.Host.Dump("CommonManager/popupRoot"));

			// The server comes back on the same port. Closing the network error popup resends, so
			// first boot reaches its info popup and the server's InitFlg stays 0.
			GameServer server = Runtime.StartServer(samePort: true);
			Player.Host.Send("SimplePopup(Clone)", "OnClose", null);
			Player.Host.Wait(2f);
			Assert.Contains("popup_info_title", Player.Host.Dump("CommonManager/popupRoot"));
			Assert.Equal(0, server.Player.InitFlg);
		}
	}
}
