// Stand-in for UnityEngine.Resources: Load(path) reads Resources/<path> beside the program.
//   <path>.bytes or <path>.txt   a TextAsset holding the file's bytes.
//   <path>.json                  a description of an asset or a prefab, in this one plain format:
//     asset:  { "type": "<ScriptableObject class>", "fields": { <fields> } }
//     prefab: { "name": "...", "active": true, "position": [x, y, z],
//               "components": [ { "type": "<Component class>", "fields": { <fields> },
//                                 "enabled": false, "send": "<child/path>:<Method>" } ],
//               "children": [ <prefab>, ... ] }
//     ("send", on a tween or a UIButton: the message its end or its click sends to that object of
//     the prefab, "" its root)
//     <fields>: "field": value, where a value is a number, a bool, a string (also an enum member's
//     name), [x, y(, z)] for a Vector2/Vector3, [r, g, b(, a)] for a Color, a list for an array or a
//     List<>, { "resource": "<path>" } for another resource, { "ref": "<child/path>" } for an object
//     inside this prefab (the GameObject or its component of the field's type), any other object for
//     a serializable class's own fields, and a bare number for an array of references: its length.
//   no file, and the last part of the path names a Component class: a prefab holding that component.
//   anything else: null, as in Unity.
// References a prefab leaves null are filled as a scene's are (see Serialized).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	public class Resources
	{
		internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		internal static string Folder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		public static Object Load(string path)
		{
			if (cache.TryGetValue(path, out Object cached) && cached) return cached;
			Object loaded = LoadUncached(path);
			if (loaded != null) cache[path] = loaded;
			return loaded;
		}

		static Object LoadUncached(string path)
		{
			string file = Path.Combine(Folder, path);
			string leaf = Path.GetFileName(path);
			foreach (string ext in new[] { ".bytes", ".txt" })
			{
				if (File.Exists(file + ext)) return new TextAsset(File.ReadAllBytes(file + ext)) { name = leaf };
			}
			if (File.Exists(file + ".json"))
			{
				using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file + ".json")))
				{
					return Describe(doc.RootElement, leaf);
				}
			}
			Type type = FindType(leaf);
			if (type != null && typeof(Component).IsAssignableFrom(type))
			{
				return AsAsset(() =>
				{
					var go = new GameObject(leaf);
					Serialized.Fill(go.AddComponentInternal(type), go, null, new HashSet<Type> { type });
					return go;
				});
			}
			return null;
		}

		// Builds a description (asset or prefab); also used for the objects in an asset bundle.
		internal static Object Describe(JsonElement e, string name)
		{
			if (e.TryGetProperty("type", out JsonElement typeName))
			{
				Type type = FindType(typeName.GetString());
				var asset = (Object)Activator.CreateInstance(type, true);
				asset.name = name;
				if (e.TryGetProperty("fields", out JsonElement fields)) SetFields(asset, fields, null);
				return asset;
			}
			return AsAsset(() =>
			{
				var made = new List<(Component, JsonElement)>();
				GameObject root = MakeObject(e, name, null, made);
				foreach (var (c, desc) in made)
				{
					var lengths = new Dictionary<string, int>();
					if (desc.TryGetProperty("fields", out JsonElement fields))
					{
						SetFields(c, fields, root);
						foreach (JsonProperty p in fields.EnumerateObject())
						{
							if (p.Value.ValueKind == JsonValueKind.Number && p.Value.TryGetInt32(out int n)) lengths[p.Name] = n;
						}
					}
					Serialized.Fill(c, c.gameObject, lengths, new HashSet<Type> { c.GetType() });
					if (desc.TryGetProperty("enabled", out JsonElement enabled)) ((Behaviour)c).enabled = enabled.GetBoolean();
					if (desc.TryGetProperty("send", out JsonElement send))
					{
						string[] to = send.GetString().Split(':');
						GameObject target = to[0] == "" ? root : root.transform.FindChild(to[0]).gameObject;
						(c is UIButton button ? button.onClick : ((UITweener)c).onFinished).Add(new EventDelegate(target, to[1]));
					}
				}
				return root;
			});
		}

		static GameObject AsAsset(Func<GameObject> make)
		{
			bool was = Engine.BuildingAsset;
			Engine.BuildingAsset = true;
			try { return make(); }
			finally { Engine.BuildingAsset = was; }
		}

		static GameObject MakeObject(JsonElement e, string name, Transform parent, List<(Component, JsonElement)> made)
		{
			var go = new GameObject(e.TryGetProperty("name", out JsonElement n) ? n.GetString() : name);
			if (parent != null) go.transform.SetParentInternal(parent);
			if (e.TryGetProperty("active", out JsonElement active)) go.activeSelf = active.GetBoolean();
			if (e.TryGetProperty("position", out JsonElement pos)) go.transform.localPosition = (Vector3)Convert(pos, typeof(Vector3), null);
			if (e.TryGetProperty("components", out JsonElement comps))
			{
				foreach (JsonElement c in comps.EnumerateArray())
				{
					Type type = FindType(c.GetProperty("type").GetString());
					made.Add((go.GetComponentInternal(type) ?? go.AddComponentInternal(type), c));
				}
			}
			if (e.TryGetProperty("children", out JsonElement children))
			{
				foreach (JsonElement c in children.EnumerateArray()) MakeObject(c, "child", go.transform, made);
			}
			return go;
		}

		static void SetFields(object obj, JsonElement fields, GameObject root)
		{
			foreach (JsonProperty p in fields.EnumerateObject())
			{
				FieldInfo f = Serialized.Fields(obj.GetType()).FirstOrDefault(x => x.Name == p.Name);
				if (f == null) throw new ArgumentException("no serialized field " + p.Name + " in " + obj.GetType().Name);
				if (p.Value.ValueKind == JsonValueKind.Number && f.FieldType.IsArray && !f.FieldType.GetElementType().IsValueType) continue;
				f.SetValue(obj, Convert(p.Value, f.FieldType, root));
			}
		}

		static object Convert(JsonElement v, Type t, GameObject root)
		{
			if (t == typeof(string)) return v.GetString();
			if (t == typeof(bool)) return v.GetBoolean();
			if (t.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString()) : Enum.ToObject(t, v.GetInt32());
			if (t.IsPrimitive) return System.Convert.ChangeType(v.GetDouble(), t);
			if (t == typeof(Vector3) || t == typeof(Vector2) || t == typeof(Color))
			{
				float[] n = v.EnumerateArray().Select(x => (float)x.GetDouble()).ToArray();
				if (t == typeof(Vector2)) return new Vector2(n[0], n[1]);
				if (t == typeof(Vector3)) return new Vector3(n[0], n[1], n.Length > 2 ? n[2] : 0f);
				return new Color(n[0], n[1], n[2], n.Length > 3 ? n[3] : 1f);
			}
			if (t.IsArray)
			{
				JsonElement[] items = v.EnumerateArray().ToArray();
				Array a = Array.CreateInstance(t.GetElementType(), items.Length);
				for (int i = 0; i < items.Length; i++) a.SetValue(Convert(items[i], t.GetElementType(), root), i);
				return a;
			}
			if (t.IsGenericType)
			{
				var list = (IList)Activator.CreateInstance(t);
				foreach (JsonElement item in v.EnumerateArray()) list.Add(Convert(item, t.GetGenericArguments()[0], root));
				return list;
			}
			if (v.ValueKind == JsonValueKind.Null) return null;
			if (v.TryGetProperty("resource", out JsonElement res)) return Load(res.GetString());
			if (v.TryGetProperty("ref", out JsonElement reference))
			{
				Transform found = root.transform.FindChild(reference.GetString());
				return t == typeof(GameObject) ? (object)found.gameObject : found.gameObject.GetComponentInternal(t);
			}
			object plain = Activator.CreateInstance(t, true);
			SetFields(plain, v, root);
			return plain;
		}

		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

		// A class by its full name, or by its short name when it is not nested in another class.
		internal static Type FindType(string name)
		{
			if (types.TryGetValue(name, out Type known)) return known;
			Type[] all = AppDomain.CurrentDomain.GetAssemblies()
				.Where(a => !a.IsDynamic && !a.GetName().Name.StartsWith("System") && !a.GetName().Name.StartsWith("Microsoft"))
				.SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); } })
				.ToArray();
			Type found = all.FirstOrDefault(t => t.FullName == name) ?? all.FirstOrDefault(t => t.Name == name && !t.IsNested);
			types[name] = found;
			return found;
		}
	}
}
