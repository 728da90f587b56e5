// The Player: starts the first scene (or the one named on the command line), runs its first second,
// then reads typed commands from standard input until quit or the end of input.
using System;

namespace Player
{
	static class Program
	{
		static int Main(string[] args)
		{
			Host.Start(args.Length > 0 ? args[0] : null);
			Host.Wait(1f);
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				Console.WriteLine("> " + line.Trim());
				if (!Host.Command(line)) break;
			}
			return 0;
		}
	}
}
