// The server stand-in's HTTP side: POST <base>/index.php?f=<code> with the form body the game sends,
// answered in the game's envelope {"request","response","app_version_result","data"} (failures: a
// non-2000 code and a message; maintenance: a "maintenance" block).
using System;
using System.Collections.Generic;
using System.IO;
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

		public PlayerState Player { get; } = new PlayerState();
		public string MaintenanceMessage { get; set; }
		public Version MinAppVersion { get; set; } = new Version(1, 0, 0);
		string Root;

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
			lock (gate)
			{
				Root = root;
				reply = Reply(code, context.Request.QueryString["current_appversion"], form);
			}
			byte[] bytes = Encoding.UTF8.GetBytes(reply);
			context.Response.ContentType = "application/json; charset=utf-8";
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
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

		internal string Reply(string code, string appVersion, Dictionary<string, string> form)
		{
			var envelope = new Dictionary<string, object> { ["request"] = code };
			if (!string.IsNullOrEmpty(MaintenanceMessage))
			{
				envelope["response"] = "5000";
				envelope["maintenance"] = new Dictionary<string, object> { ["mode"] = 1, ["message"] = MaintenanceMessage };
				return JsonSerializer.Serialize(envelope);
			}
			bool current = Version.TryParse(appVersion, out Version v) && v >= MinAppVersion;
			envelope["app_version_result"] = current ? "ok" : "ng";
			try
			{
				envelope["data"] = code == "resource_list" ? Bundles.List(Root) : Player.Handle(code, form);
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
