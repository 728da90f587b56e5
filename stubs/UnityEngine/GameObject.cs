// Stand-in for UnityEngine.GameObject: components, the active flag, layer, Find and SendMessage.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelf = true;
		internal bool keepOnLoad;
		// A prefab held by Resources: never in the scene, its scripts never run until it is instantiated.
		internal bool isAsset;
		Transform t;

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			isAsset = Engine.BuildingAsset;
			t = (Transform)AddComponentInternal(typeof(Transform));
			Engine.Register(this);
			foreach (Type type in components) AddComponentInternal(type);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return t; } }
		/// <summary>
		/// Any int is kept here, while Unity accepts only layers 0 to 31.
		/// </summary>
		public int layer { get; set; }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

		internal bool activeInHierarchy
		{
			get
			{
				for (Transform p = t; p != null; p = p.parentInternal)
				{
					if (!p.gameObject.activeSelf) return false;
				}
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (activeSelf == value) return;
			bool before = activeInHierarchy;
			activeSelf = value;
			if (before != activeInHierarchy) Engine.ActiveChanged(this, !before);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponentInternal(typeof(T));
		}

		internal Component AddComponentInternal(Type type)
		{
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type t in req.types)
				{
					if (GetComponentInternal(t) == null) AddComponentInternal(t);
				}
			}
			var c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			Engine.Added(c);
			return c;
		}

		internal Component GetComponentInternal(Type type)
		{
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c) && !c.destroyed) return c;
			}
			return null;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
			{
				if (c is T found && !c.destroyed) return found;
			}
			return default(T);
		}

		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			foreach (Component c in components)
			{
				if (c is T found && !c.destroyed) list.Add(found);
			}
			return list.ToArray();
		}

		public T[] GetComponentsInChildren<T>()
		{
			var list = new List<T>();
			Collect(this, list);
			return list.ToArray();
		}

		static void Collect<T>(GameObject go, List<T> list)
		{
			if (!go.activeSelf) return;
			list.AddRange(go.GetComponents<T>());
			foreach (Transform child in go.transform.children) Collect(child.gameObject, list);
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject go in Engine.SceneObjects())
			{
				if (go.transform.parentInternal != null) continue;
				Transform found = go.transform.FindPath(name);
				if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
			}
			return null;
		}

		internal void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in components.ToArray())
			{
				if (c is MonoBehaviour mb && !mb.destroyed) received |= Engine.Message(mb, methodName, value);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}
	}
}
