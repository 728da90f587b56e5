// The game server stand-in as a program: `Server [port]` (default 5080) answers on 127.0.0.1 until
// it is stopped. --maintenance "<message>" starts it in maintenance; --min-app-version <v> refuses
// older clients.
using System;
using System.Threading;

namespace Server
{
	static class Program
	{
		static int Main(string[] args)
		{
			int port = 5080;
			var server = new GameServer();
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--maintenance" && i + 1 < args.Length) server.MaintenanceMessage = args[++i];
				else if (args[i] == "--min-app-version" && i + 1 < args.Length) server.MinAppVersion = new Version(args[++i]);
				else port = int.Parse(args[i]);
			}
			server.Start(port);
			Console.WriteLine("[Server] listening on http://127.0.0.1:" + port + "/nsh");
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
