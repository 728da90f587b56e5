// The engine stand-in's serialization (not a Unity type). Unity fills a scene's and a prefab's
// references from the scene file; here each serialized reference field still null gets a child named
// after the field carrying the component it needs (blank assets for art), and an array the length the
// scene table or prefab description gives. Instantiate copies the serialized fields, pointing
// references inside the copy at the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Serialized
	{
		static readonly Type[] blankAssets = { typeof(Texture), typeof(Texture2D), typeof(Material), typeof(AudioClip), typeof(AnimationCurve) };

		internal static IEnumerable<FieldInfo> Fields(Type type)
		{
			var list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute))) continue;
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType)) list.Add(f);
				}
			}
			return list;
		}

		static bool Serializable(Type t)
		{
			// This accepts nested containers such as int[][] or List<int[]>, which Unity's
			// serializer leaves out.
			if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
				|| (t.IsDefined(typeof(SerializableAttribute)) && !typeof(Delegate).IsAssignableFrom(t) && !t.IsGenericType);
		}

		// Gives each serialized reference of obj that is still null what the scene would hold.
		// lengths: array lengths by field name; ancestors: the component types already made on this
		// branch, so a type that refers to itself stops.
		internal static void Fill(object obj, GameObject owner, IDictionary<string, int> lengths, HashSet<Type> ancestors)
		{
			foreach (FieldInfo f in Fields(obj.GetType()))
			{
				Type t = f.FieldType;
				object value = f.GetValue(obj);
				if (t == typeof(string))
				{
					if (value == null) f.SetValue(obj, "");
				}
				else if (t.IsArray)
				{
					if (value == null)
					{
						int n = lengths != null && lengths.TryGetValue(f.Name, out int len) ? len : 0;
						Array a = Array.CreateInstance(t.GetElementType(), n);
						for (int i = 0; i < n; i++) a.SetValue(Make(t.GetElementType(), f.Name + "[" + i + "]", owner, ancestors), i);
						f.SetValue(obj, a);
					}
				}
				else if (t.IsGenericType)
				{
					if (value == null) f.SetValue(obj, Activator.CreateInstance(t));
				}
				else if (value == null || (value is Object o && !o))
				{
					if (!t.IsValueType) f.SetValue(obj, Make(t, f.Name, owner, ancestors));
				}
				else if (!typeof(Object).IsAssignableFrom(t) && (!t.IsValueType || !t.IsPrimitive && !t.IsEnum && t.Namespace != "UnityEngine"))
				{
					// A struct is filled in its boxed copy, then set back.
					Fill(value, owner, null, ancestors);
					if (t.IsValueType) f.SetValue(obj, value);
				}
			}
		}

		static object Make(Type t, string name, GameObject owner, HashSet<Type> ancestors)
		{
			// A child the scene table or the prefab description already made under that name.
			Transform made = owner.transform.FindChild(name);
			if (made != null && (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t)))
			{
				if (t == typeof(GameObject)) return made.gameObject;
				Component existing = made.gameObject.GetComponentInternal(t);
				if (existing != null || t.IsAbstract) return existing;
				return Add(made.gameObject, t, ancestors);
			}
			if (t == typeof(GameObject))
			{
				var child = new GameObject(name);
				child.transform.SetParentInternal(owner.transform);
				return child;
			}
			if (typeof(Component).IsAssignableFrom(t))
			{
				if (ancestors.Contains(t) || t.IsAbstract) return null;
				var child = new GameObject(name);
				child.transform.SetParentInternal(owner.transform);
				return t == typeof(Transform) ? child.transform : Add(child, t, ancestors);
			}
			if (blankAssets.Contains(t)) return Activator.CreateInstance(t);
			if (!typeof(Object).IsAssignableFrom(t) && !t.IsValueType && t.GetConstructor(Type.EmptyTypes) != null)
			{
				object plain = Activator.CreateInstance(t);
				Fill(plain, owner, null, ancestors);
				return plain;
			}
			return null;
		}

		// Adds the component (and the ones it requires), then fills them all.
		static Component Add(GameObject go, Type t, HashSet<Type> ancestors)
		{
			Component c = go.AddComponentInternal(t);
			var below = new HashSet<Type>(ancestors) { t };
			foreach (Component each in go.components.ToArray())
			{
				if (!(each is Transform)) Fill(each, go, null, below);
			}
			return c;
		}

		// ---- Instantiate ----

		internal static Object Clone(Object original)
		{
			if (original is GameObject go) return CloneHierarchy(go);
			if (original is Component c)
			{
				GameObject copy = CloneHierarchy(c.gameObject);
				int index = c.gameObject.components.IndexOf(c);
				return copy.components[index];
			}
			var map = new Dictionary<object, object>();
			Object asset = (Object)Activator.CreateInstance(original.GetType(), true);
			map[original] = asset;
			CopyFields(original, asset, map);
			asset.name = original.name + "(Clone)";
			return asset;
		}

		static GameObject CloneHierarchy(GameObject original)
		{
			var map = new Dictionary<object, object>();
			var pairs = new List<(Component, Component)>();
			GameObject root = null;
			bool wasAsset = Engine.BuildingAsset;
			Engine.BuildingAsset = false;
			try
			{
				Engine.Build(() =>
				{
					root = CopyObjects(original, null, map, pairs);
					root.name = original.name + "(Clone)";
					foreach (var (from, to) in pairs) CopyFields(from, to, map);
				});
			}
			finally { Engine.BuildingAsset = wasAsset; }
			return root;
		}

		static GameObject CopyObjects(GameObject from, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
		{
			var to = new GameObject(from.name);
			to.activeSelf = from.activeSelf;
			to.layer = from.layer;
			map[from] = to;
			Transform t = to.transform;
			t.localPosition = from.transform.localPosition;
			t.localScale = from.transform.localScale;
			t.localRotation = from.transform.localRotation;
			if (parent != null) t.SetParentInternal(parent);
			map[from.transform] = t;
			foreach (Component c in from.components)
			{
				if (c is Transform) continue;
				Component copy = AddRaw(to, c.GetType());
				map[c] = copy;
				pairs.Add((c, copy));
			}
			foreach (Transform child in from.transform.children) CopyObjects(child.gameObject, t, map, pairs);
			return to;
		}

		static Component AddRaw(GameObject go, Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.go = go;
			go.components.Add(c);
			Engine.Added(c);
			return c;
		}

		static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in Fields(from.GetType()))
			{
				f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map));
			}
			if (from is Behaviour b) ((Behaviour)to).enabled = b.enabled;
		}

		static object CopyValue(object value, Type type, Dictionary<object, object> map)
		{
			if (value == null || type.IsPrimitive || type.IsEnum || value is string) return value;
			if (value is Object o) return map.TryGetValue(o, out object mapped) ? mapped : o;
			if (value is Array a)
			{
				Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), a.GetType().GetElementType(), map), i);
				return copy;
			}
			if (value is IList list && value.GetType().IsGenericType)
			{
				var copy = (IList)Activator.CreateInstance(value.GetType());
				Type element = value.GetType().GetGenericArguments()[0];
				foreach (object item in list) copy.Add(CopyValue(item, element, map));
				return copy;
			}
			if (value.GetType().IsValueType && value.GetType().Namespace == "UnityEngine") return value;
			// A plain object is rebuilt as its runtime type, where Unity's serializer would copy
			// it as the field's declared type.
			object plain = Activator.CreateInstance(value.GetType(), true);
			CopyFields(value, plain, map);
			return plain;
		}
	}
}
