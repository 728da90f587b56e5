// Stand-in for UnityEngine.Transform: a real hierarchy with local and world position, rotation and scale.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		internal Transform parentInternal;
		internal readonly List<Transform> children = new List<Transform>();
		Vector3 localPos;
		Vector3 localScl = Vector3.one;
		Quaternion localRot = Quaternion.identity;

		public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
		public Vector3 localScale { get { return localScl; } set { localScl = value; } }
		public Quaternion localRotation { get { return localRot; } set { localRot = value; } }
		public int childCount { get { return children.Count; } }

		Quaternion WorldRotation()
		{
			return parentInternal == null ? localRot : Quaternion.Mul(parentInternal.WorldRotation(), localRot);
		}

		Vector3 WorldScale()
		{
			if (parentInternal == null) return localScl;
			Vector3 p = parentInternal.WorldScale();
			return new Vector3(p.x * localScl.x, p.y * localScl.y, p.z * localScl.z);
		}

		public Vector3 position
		{
			get
			{
				if (parentInternal == null) return localPos;
				Vector3 s = parentInternal.WorldScale();
				// Scales are multiplied per axis and applied before the whole world rotation, so
				// under a rotated child of a non-uniformly scaled parent this differs from Unity,
				// whose matrices skew.
				Vector3 scaled = new Vector3(localPos.x * s.x, localPos.y * s.y, localPos.z * s.z);
				return parentInternal.position + Quaternion.Rotate(parentInternal.WorldRotation(), scaled);
			}
			set
			{
				if (parentInternal == null) { localPos = value; return; }
				Vector3 v = Quaternion.Rotate(parentInternal.WorldRotation().Inverse(), value - parentInternal.position);
				Vector3 s = parentInternal.WorldScale();
				localPos = new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
			}
		}

		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

		public Transform parent
		{
			get { return parentInternal; }
			set
			{
				// Only the world position is kept; Unity's parent setter also keeps world rotation
				// and scale, which here change with the new parent.
				Vector3 world = position;
				SetParentInternal(value);
				position = world;
			}
		}

		internal void SetParentInternal(Transform value)
		{
			bool before = gameObject.activeInHierarchy;
			if (parentInternal != null) parentInternal.children.Remove(this);
			parentInternal = value;
			if (value != null) value.children.Add(this);
			if (before != gameObject.activeInHierarchy) Engine.ActiveChanged(gameObject, !before);
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public Transform FindChild(string name)
		{
			Transform current = this;
			foreach (string part in name.Split('/'))
			{
				current = current.children.Find(c => c.name == part && !c.destroyed);
				if (current == null) return null;
			}
			return current;
		}

		public void Rotate(Vector3 axis, float angle)
		{
			localRot = Quaternion.Mul(localRot, Quaternion.AngleAxis(angle, axis));
		}

		internal Transform Root()
		{
			Transform r = this;
			while (r.parentInternal != null) r = r.parentInternal;
			return r;
		}

		// A slash-separated path from this root ("Root/Child/Leaf"), or a name searched anywhere below.
		internal Transform FindPath(string path)
		{
			if (path.Contains('/'))
			{
				string[] parts = path.Trim('/').Split('/', 2);
				if (parts[0] != name) return null;
				return parts.Length == 1 ? this : FindChild(parts[1]);
			}
			if (name == path) return this;
			foreach (Transform child in children)
			{
				Transform found = child.FindPath(path);
				if (found != null) return found;
			}
			return null;
		}
	}
}
