// Stand-in for Unity's Mathf: the members the game calls.
using System;

namespace UnityEngine
{
	public struct Mathf
	{
		public static float Abs(float f) { return Math.Abs(f); }
		public static float Ceil(float f) { return (float)Math.Ceiling(f); }
		public static float Cos(float f) { return (float)Math.Cos(f); }
		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
		public static float Max(float a, float b) { return Math.Max(a, b); }
		public static float Min(float a, float b) { return Math.Min(a, b); }
		public static int Max(int a, int b) { return Math.Max(a, b); }
		public static int Min(int a, int b) { return Math.Min(a, b); }
	}
}
