// Stand-in for UnityEngine.Debug: the log goes to standard output.
using System;

namespace UnityEngine
{
	public class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
	}
}
