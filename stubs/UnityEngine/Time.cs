// Stand-in for UnityEngine.Time: simulated, every frame is 1/30 s, so runs are fast and repeatable.
namespace UnityEngine
{
	public class Time
	{
		public static float deltaTime { get { return Engine.FrameTime; } }
		public static float time { get { return Engine.Time; } }
	}
}
