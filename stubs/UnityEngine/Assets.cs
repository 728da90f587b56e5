// Stand-ins for Unity's asset types: art and sound are blank holders, a TextAsset holds its bytes.
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
	}

	public class TextAsset : Object
	{
		readonly byte[] data;

		internal TextAsset(byte[] data) { this.data = data; }

		public byte[] bytes { get { return data; } }
	}

	public class Texture : Object
	{
	}

	public class Texture2D : Texture
	{
	}

	public class Shader : Object
	{
		public static Shader Find(string name)
		{
			return new Shader { name = name };
		}
	}

	public class Material : Object
	{
		public Texture mainTexture { get; set; }
		public Vector2 mainTextureOffset { get; set; }
		public int renderQueue { get; set; }
	}

	public class AudioClip : Object
	{
	}

	[Serializable]
	public class AnimationCurve
	{
	}
}
