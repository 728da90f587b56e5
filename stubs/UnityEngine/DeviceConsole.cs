// Stand-in for the developer library's on-device log console: the log goes to standard output.
namespace Obnedor
{
	public class DeviceConsole
	{
		public static void Log(string message)
		{
			System.Console.WriteLine(message);
		}
	}
}
