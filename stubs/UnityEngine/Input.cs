// Stand-in for UnityEngine.Input, Touch and Screen: the Player delivers taps through UICamera, so no
// finger is ever on the screen here; the screen has the game's portrait size.
namespace UnityEngine
{
	public class Input
	{
		public static int touchCount { get { return 0; } }

		public static Touch GetTouch(int index)
		{
			throw new System.ArgumentException("Index out of bounds.");
		}
	}

	public struct Touch
	{
		public Vector2 position { get; internal set; }
	}

	public class Screen
	{
		public static int width { get { return 640; } }
		public static int height { get { return 1136; } }
	}
}
