// Stand-ins for Unity's renderers, camera, colliders, particles and legacy animation: inert holders
// with the members the game calls. Nothing is drawn; an animation finishes at once.
using System;
using System.Collections;

namespace UnityEngine
{
	public class Renderer : Component
	{
		/// <summary>
		/// A fixed one-unit box at the transform's position, while Unity sizes bounds to the mesh.
		/// </summary>
		public Bounds bounds { get { return new Bounds { center = transform.position, size = Vector3.one }; } }
		public Material material { get; set; } = new Material();
		public bool enabled { get; set; } = true;
	}

	public class MeshRenderer : Renderer
	{
	}

	public class TrailRenderer : Renderer
	{
	}

	public class Camera : Behaviour
	{
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class BoxCollider : Collider
	{
	}

	public class ParticleSystem : Component
	{
		public Color startColor { get; set; } = Color.white;
		public int particleCount { get { return 0; } }

		public void Play() { }
		/// <summary>
		/// No particles ever exist here, while Unity reports the live ones.
		/// </summary>
		public bool IsAlive() { return false; }
		public int GetParticles(Particle[] particles) { return 0; }
		public void SetParticles(Particle[] particles, int size) { }

		public struct Particle
		{
			public Color32 color { get; set; }
			public float lifetime { get; set; }
			public float startLifetime { get; set; }
		}
	}

	public class TrackedReference
	{
	}

	public class AnimationState : TrackedReference
	{
		public float normalizedTime { get; set; }
	}

	public class Animation : Behaviour, IEnumerable
	{
		public bool isPlaying { get { return false; } }

		public bool Play() { return true; }
		public bool Play(string animation) { return true; }

		public IEnumerator GetEnumerator() { return Array.Empty<AnimationState>().GetEnumerator(); }
	}

	public sealed class GUILayoutOption
	{
	}

	public class GUILayout
	{
		public static void Label(string text, params GUILayoutOption[] options) { }
	}
}
