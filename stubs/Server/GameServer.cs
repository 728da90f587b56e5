// The server stand-in's HTTP side: POST <base>/index.php?f=<code> with the form body the game sends,
// answered in the game's envelope {"request","response","app_version_result","data"} (failures: a
// non-2000 code and a message; maintenance: a "maintenance" block). It keeps a player a device, by
// the device header the framework sends, and does what moves between players: handover and invites.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Server
{
	public sealed class GameServer
	{
		HttpListener listener;
		readonly object gate = new object();

		// The first player, taken by the first device that asks; each later new device gets a new one.
		public PlayerState Player { get; } = new PlayerState();
		readonly List<PlayerState> players = new List<PlayerState>();
		readonly Dictionary<string, PlayerState> devices = new Dictionary<string, PlayerState>();
		const string DeviceHeader = "X-Device-Id";
		public string MaintenanceMessage { get; set; }
		public Version MinAppVersion { get; set; } = new Version(1, 0, 0);

		public void Start(int port)
		{
			listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Task.Run(Serve);
		}

		public void Stop()
		{
			listener.Close();
		}

		async Task Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = await listener.GetContextAsync(); }
				catch (Exception) { return; }
				_ = Task.Run(() => Answer(context));
			}
		}

		void Answer(HttpListenerContext context)
		{
			string path = context.Request.Url.AbsolutePath;
			if (path.EndsWith(".unity3d"))
			{
				string bundle = Bundles.File(Path.GetFileNameWithoutExtension(path));
				context.Response.StatusCode = bundle == null ? 404 : 200;
				if (bundle != null) context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(bundle));
				context.Response.Close();
				return;
			}
			// The bundles lie beside index.php, under bundles/.
			string root = context.Request.Url.GetLeftPart(UriPartial.Authority) + path.Substring(0, path.LastIndexOf('/')) + "/bundles";
			string body;
			using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
			Dictionary<string, string> form = Form(body);
			string code = context.Request.QueryString["f"] ?? (form.TryGetValue("f", out string f) ? f : "");
			string reply;
			lock (gate) reply = Reply(code, context.Request.QueryString["current_appversion"], form, context.Request.Headers[DeviceHeader] ?? "", root);
			byte[] bytes = Encoding.UTF8.GetBytes(reply);
			context.Response.ContentType = "application/json; charset=utf-8";
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		PlayerState Of(string device)
		{
			if (devices.TryGetValue(device, out PlayerState player)) return player;
			player = players.Count == 0 ? Player : new PlayerState { Member = players.Count + 1, InviteCode = string.Format("LOCAL{0:D3}", players.Count + 1) };
			players.Add(player);
			devices[device] = player;
			return player;
		}

		// The account of a handover code moves to this device; the device that held it starts anew.
		object HandOver(string device, string code)
		{
			PlayerState player = players.FirstOrDefault(p => p.HandoverCode != null && p.HandoverCode == code);
			if (player == null) throw new Refused("4141", "unknown handover code");
			player.HandoverCode = null;
			foreach (string other in devices.Where(d => d.Value == player).Select(d => d.Key).ToList()) devices.Remove(other);
			devices[device] = player;
			return player.Handle("main_status", new Dictionary<string, string>());
		}

		// A friend's invite code, once: both players get a present.
		object Invite(PlayerState player, string code)
		{
			PlayerState friend = players.FirstOrDefault(p => p != player && p.InviteCode == code);
			if (friend == null) throw new Refused("4143", "unknown invite code");
			if (player.Invitee != 0) throw new Refused("4144", "already invited");
			player.Invitee = friend.Member;
			friend.InvitedCount++;
			friend.GivePresent(PlayerState.CrystalItem, 1, "Invitation", player.Nickname + " accepted your invitation.");
			player.GivePresent(PlayerState.CrystalItem, 1, "Invitation", "Thank you for joining.");
			return player.Handle("main_status", new Dictionary<string, string>());
		}

		// The body is f=<code>&name=value..., the values raw JSON or percent-encoded.
		static Dictionary<string, string> Form(string body)
		{
			var form = new Dictionary<string, string>();
			foreach (string pair in body.Split('&'))
			{
				int eq = pair.IndexOf('=');
				if (eq > 0) form[pair.Substring(0, eq)] = Uri.UnescapeDataString(pair.Substring(eq + 1));
			}
			return form;
		}

		internal string Reply(string code, string appVersion, Dictionary<string, string> form, string device, string root)
		{
			var envelope = new Dictionary<string, object> { ["request"] = code };
			if (!string.IsNullOrEmpty(MaintenanceMessage))
			{
				envelope["response"] = "5000";
				envelope["maintenance"] = new Dictionary<string, object> { ["mode"] = 1, ["message"] = MaintenanceMessage };
				return JsonSerializer.Serialize(envelope);
			}
			// The store bridge's receipts carry no app version.
			bool current = appVersion == null || Version.TryParse(appVersion, out Version v) && v >= MinAppVersion;
			envelope["app_version_result"] = current ? "ok" : "ng";
			if (!current)
			{
				// An outdated app is only told so: its request changes nothing.
				envelope["response"] = "2000";
				return JsonSerializer.Serialize(envelope);
			}
			try
			{
				PlayerState player = Of(device);
				switch (code)
				{
					case "resource_list": envelope["data"] = Bundles.List(root); break;
					case "handover_regist": envelope["data"] = HandOver(device, form.GetValueOrDefault("handover_code")); break;
					case "main_invite": envelope["data"] = Invite(player, form.GetValueOrDefault("invite_code")); break;
					default: envelope["data"] = player.Handle(code, form); break;
				}
				envelope["response"] = "2000";
			}
			catch (Refused r)
			{
				envelope["response"] = r.Code;
				envelope["message"] = r.Message;
			}
			return JsonSerializer.Serialize(envelope);
		}
	}

	// A request the player's state does not allow: answered with its code and message.
	public sealed class Refused : Exception
	{
		public string Code { get; }

		public Refused(string code, string message) : base(message) { Code = code; }
	}
}
