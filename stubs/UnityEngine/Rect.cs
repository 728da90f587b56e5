// Stand-in for Unity's Rect and Bounds: the members the game calls.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Rect
	{
		public float x { get; set; }
		public float y { get; set; }
		public float width { get; set; }
		public float height { get; set; }

		public Vector2 center
		{
			get { return new Vector2(x + width / 2f, y + height / 2f); }
			set { x = value.x - width / 2f; y = value.y - height / 2f; }
		}
	}

	[Serializable]
	public struct Bounds
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; }
	}
}
