// Stand-in for UnityEngine.Application: the data folder (setting SHANGHAI_DATA, else data/ under the
// working folder), scene loads through the Player's scene table, OpenURL and Quit logged.
using System;
using System.IO;

namespace UnityEngine
{
	public class Application
	{
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("SHANGHAI_DATA");
				if (string.IsNullOrEmpty(path)) path = Path.Combine(Directory.GetCurrentDirectory(), "data");
				Directory.CreateDirectory(path);
				return Path.GetFullPath(path);
			}
		}

		public static string loadedLevelName { get { return Engine.LoadedLevelName; } }

		/// <summary>
		/// Always Japanese in this stub, whatever the machine is set to, unlike Unity, which
		/// reports the device's language.
		/// </summary>
		public static SystemLanguage systemLanguage { get { return SystemLanguage.Japanese; } }

		/// <summary>
		/// Always local network in this stub, unlike Unity, which reports the device's actual
		/// connection state.
		/// </summary>
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

		public static void LoadLevel(string name)
		{
			Console.WriteLine("[Player] LoadLevel(\"" + name + "\") requested");
			Engine.LoadLevel(name, false);
		}

		public static void LoadLevelAdditive(string name)
		{
			Console.WriteLine("[Player] LoadLevelAdditive(\"" + name + "\") requested");
			Engine.LoadLevel(name, true);
		}

		public static void OpenURL(string url)
		{
			Console.WriteLine("[Player] OpenURL " + url);
		}

		public static void Quit()
		{
			Console.WriteLine("[Player] Application.Quit");
		}
	}

	public enum SystemLanguage
	{
		English = 10,
		Japanese = 22,
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork,
	}
}
