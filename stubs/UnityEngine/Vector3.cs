// Stand-in for Unity's Vector3: the members the game calls.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public Vector3(float x, float y) { this.x = x; this.y = y; this.z = 0f; }

		public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
		public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
		public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }
		public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }
		public static Vector3 back { get { return new Vector3(0f, 0f, -1f); } }

		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }

		public Vector3 normalized
		{
			get
			{
				float m = magnitude;
				return m > 1E-05f ? this * (1f / m) : zero;
			}
		}

		public static Vector3 Cross(Vector3 a, Vector3 b)
		{
			return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		}

		public static float Angle(Vector3 from, Vector3 to)
		{
			float d = from.magnitude * to.magnitude;
			if (d < 1E-15f) return 0f;
			float c = Math.Clamp((from.x * to.x + from.y * to.y + from.z * to.z) / d, -1f, 1f);
			return (float)(Math.Acos(c) * 180.0 / Math.PI);
		}

		public static Vector3 Slerp(Vector3 a, Vector3 b, float t)
		{
			t = Math.Clamp(t, 0f, 1f);
			float ma = a.magnitude, mb = b.magnitude;
			if (ma < 1E-05f || mb < 1E-05f) return a + (b - a) * t;
			Vector3 na = a * (1f / ma), nb = b * (1f / mb);
			float dot = Math.Clamp(na.x * nb.x + na.y * nb.y + na.z * nb.z, -1f, 1f);
			float theta = (float)Math.Acos(dot) * t;
			Vector3 rel = (nb - na * dot).normalized;
			Vector3 dir = na * (float)Math.Cos(theta) + rel * (float)Math.Sin(theta);
			return dir * (ma + (mb - ma) * t);
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static bool operator ==(Vector3 a, Vector3 b) { return (a - b).magnitude < 1E-05f; }
		public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }

		public override bool Equals(object other) { return other is Vector3 v && x == v.x && y == v.y && z == v.z; }
		/// <summary>
		/// HashCode.Combine is seeded anew in each process, so these hashes change from run to run,
		/// unlike Unity's, which come from the components alone. Equal vectors still hash alike
		/// within a run.
		/// </summary>
		public override int GetHashCode() { return HashCode.Combine(x, y, z); }
		public override string ToString() { return string.Format("({0:F1}, {1:F1}, {2:F1})", x, y, z); }
	}
}
