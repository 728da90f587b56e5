using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Server;

namespace Shanghai.Tests
{
	// A fresh run of the game as a new process would have it: its own data folder, the game's static
	// state at its start, the log captured, and the Player's runtime on a scene; with a server
	// stand-in on a free loopback port when one is asked for.
	static class Runtime
	{
		internal static StringWriter Log;
		static GameServer running;

		internal static int Port;

		internal static GameServer StartServer(bool samePort = false)
		{
			running?.Stop();
			int port = samePort ? Port : (Port = FreePort());
			running = new GameServer();
			running.Start(port);
			Environment.SetEnvironmentVariable("SHANGHAI_SERVER", "http://127.0.0.1:" + port + "/nsh");
			return running;
		}

		// A loopback port that nothing listens on now.
		internal static int FreePort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		internal static void StopServer()
		{
			running?.Stop();
			running = null;
		}

		internal static void Boot(string scene, bool withServer = false, bool keepData = false)
		{
			if (!withServer)
			{
				StopServer();
				Environment.SetEnvironmentVariable("SHANGHAI_SERVER", null);
			}
			if (!keepData) Environment.SetEnvironmentVariable("SHANGHAI_DATA", Path.Combine(Path.GetTempPath(), "shanghai-" + Guid.NewGuid()));
			Fresh(typeof(MFRequest), "_BaseURL", "");
			Fresh(typeof(MFRequest), "_BaseURLGetInterval", 0f);
			Fresh(typeof(MFRequest), "isNetworkInitialized", false);
			Fresh(typeof(Obnedor.OptionManager), "instance", null);
			Fresh(typeof(Obnedor.CommunicationUtil), "isFinishedCommunication", true);
			Fresh(typeof(Obnedor.AssetBundleManager), "instance", null);
			Obnedor.MobaFramework.answerPaid = false;
			Obnedor.MobaFramework.unfinished.Clear();
			Obnedor.TapjoyManager.points = 0;
			Log = new StringWriter();
			Console.SetOut(Log);
			Player.Host.Start(scene);
		}

		// A returning player (not a first boot) on the Title scene, reached from Logo.
		internal static GameServer ToTitle(Action<GameServer> setUp = null, Action beforeLogo = null, GameServer running = null)
		{
			GameServer server = running ?? StartServer();
			server.Player.InitFlg = 0;
			setUp?.Invoke(server);
			Boot("Logo", withServer: true, keepData: running != null);
			beforeLogo?.Invoke();
			Xunit.Assert.True(WaitFor(() => Player.Host.Scene == "Title", 15f));
			Player.Host.Wait(4f);
			return server;
		}

		// On to the map with the title's tap; the day's login bonus already taken unless asked for.
		internal static GameServer ToMap(Action<GameServer> setUp = null, bool loginBonus = false)
		{
			GameServer server = ToTitle(s =>
			{
				if (!loginBonus) s.Player.BonusDay = s.Player.Clock().Date;
				setUp?.Invoke(s);
			});
			Player.Host.Send("Title", "OnClickDisplay", null);
			Xunit.Assert.True(WaitFor(() => Player.Host.Scene == "StageSelectVer2"));
			Player.Host.Wait(1f);
			return server;
		}

		// On from the map into the current stage, its stamina paid, its tiles shown.
		internal static GameServer ToGame()
		{
			GameServer server = ToMap();
			Player.Host.Click("CurrentStageSphere(Clone)");
			Player.Host.Wait(0.5f);
			Player.Host.Send(Popup("StageSelectPopup"), "OnClickLeftButton", null);
			Xunit.Assert.True(WaitFor(() => Player.Host.Scene == "Shanghai"));
			Player.Host.Wait(4f);
			return server;
		}

		// Every component of that type on the scene's objects.
		internal static System.Collections.Generic.IEnumerable<T> All<T>()
		{
			return System.Linq.Enumerable.SelectMany(UnityEngine.Engine.SceneObjects(), go => go.GetComponents<T>());
		}

		// Runs frames until the condition holds, checking it every step, for at most the given
		// simulated seconds.
		internal static bool WaitFor(Func<bool> condition, float seconds = 10f, float step = 0.1f)
		{
			for (float t = 0; t < seconds && !condition(); t += step) Player.Host.Wait(step);
			return condition();
		}

		// The path of the popup of that class open under the popup root.
		internal static string Popup(string name)
		{
			return "CommonManager/popupRoot/" + name + "(Clone)";
		}

		// The text of the label at that path.
		internal static string Text(string path)
		{
			return Player.Host.Find(path).GetComponent<UILabel>().text;
		}

		internal static string PopupBody(string name)
		{
			return Text(Popup(name) + "/bodyLabel");
		}

		static void Fresh(Type type, string field, object value)
		{
			type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
		}
	}
}
