// Stand-in for UnityEngine.Component, Behaviour and the attributes scripts carry.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject go;

		public override string name
		{
			get { return go.name; }
			set { go.name = value; }
		}

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public Animation animation { get { return go.GetComponent<Animation>(); } }
		public Collider collider { get { return go.GetComponent<Collider>(); } }
		public Renderer renderer { get { return go.GetComponent<Renderer>(); } }

		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public T[] GetComponents<T>() { return go.GetComponents<T>(); }
		public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(); }

		public T GetComponentInChildren<T>()
		{
			T[] found = go.GetComponentsInChildren<T>();
			return found.Length > 0 ? found[0] : default(T);
		}

		public void SendMessage(string methodName) { go.SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { go.SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { go.SendMessage(methodName, null, options); }
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;

		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled == value) return;
				isEnabled = value;
				if (this is MonoBehaviour mb) Engine.EnabledChanged(mb, value);
			}
		}
	}

	public enum SendMessageOptions
	{
		RequireReceiver,
		DontRequireReceiver,
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		internal readonly Type[] types;

		public RequireComponent(Type requiredComponent) { types = new[] { requiredComponent }; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) { types = new[] { requiredComponent, requiredComponent2 }; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		/// <summary>
		/// The menu path is dropped here, while in Unity it places the script in the editor's Add
		/// Component menu.
		/// </summary>
		public AddComponentMenu(string menuName) { }
	}
}
