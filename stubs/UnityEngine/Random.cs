// Stand-in for UnityEngine.Random: a seeded generator; the same seed gives the same run.
namespace UnityEngine
{
	public class Random
	{
		static int currentSeed = 1;
		static System.Random generator = new System.Random(1);

		public static int seed
		{
			get { return currentSeed; }
			set { currentSeed = value; generator = new System.Random(value); }
		}

		public static int Range(int min, int max)
		{
			return max <= min ? min : generator.Next(min, max);
		}

		public static float Range(float min, float max)
		{
			return min + (float)generator.NextDouble() * (max - min);
		}
	}
}
