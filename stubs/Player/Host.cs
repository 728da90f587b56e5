// The host's part of the Player: builds the scenes of the scene table, runs frames and delivers the
// typed commands to the engine stand-in. No game logic lives here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace Player
{
	public static class Host
	{
		// Starts a fresh runtime on the named scene (the first scene when none is named).
		public static void Start(string scene = null)
		{
			Engine.Reset();
			Engine.SceneTable = Build;
			Engine.LoadFirst(scene ?? SceneTable.First);
		}

		static Action Build(string name)
		{
			if (!SceneTable.Scenes.TryGetValue(name, out SceneTable.Scene scene)) return null;
			return () =>
			{
				var root = new GameObject(name, scene.Components);
				foreach (SceneTable.Child child in scene.Children) Make(root, child);
				// Once every object is there, the references the scene file would hold.
				foreach (GameObject go in new[] { root }.Concat(scene.Children.Select(c => root.transform.FindChild(c.Path).gameObject)))
				{
					foreach (Component c in go.components.ToArray())
					{
						Serialized.Fill(c, go, go == root ? scene.Lengths : null, new HashSet<Type> { c.GetType() });
					}
				}
				SetValues(root, scene.Values);
				foreach (SceneTable.Child child in scene.Children) SetValues(root.transform.FindChild(child.Path).gameObject, child.Values);
			};
		}

		// The values the scene file gives the fields of an object's components.
		static void SetValues(GameObject go, Dictionary<string, Func<object>> values)
		{
			foreach (KeyValuePair<string, Func<object>> value in values)
			{
				foreach (Component c in go.components)
				{
					c.GetType().GetField(value.Key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.SetValue(c, value.Value());
				}
			}
		}

		static void Make(GameObject root, SceneTable.Child child)
		{
			Transform parent = root.transform;
			foreach (string part in child.Path.Split('/'))
			{
				Transform next = parent.FindChild(part);
				if (next == null)
				{
					next = new GameObject(part).transform;
					next.SetParentInternal(parent);
				}
				parent = next;
			}
			GameObject go = parent.gameObject;
			foreach (Type type in child.Components) go.AddComponentInternal(type);
			UITweener tween = go.GetComponent<UITweener>();
			if (tween != null)
			{
				tween.duration = child.Tween;
				tween.enabled = child.Enabled;
				foreach (string call in (child.OnFinished ?? "").Split(", ", StringSplitOptions.RemoveEmptyEntries))
				{
					string[] to = call.Split(':');
					EventDelegate.Add(tween.onFinished, () =>
					{
						GameObject target = to.Length == 1 ? root : root.transform.FindChild(to[0])?.gameObject;
						if (target) target.SendMessage(to[^1], null, SendMessageOptions.RequireReceiver);
					});
				}
			}
			go.activeSelf = child.Active;
		}

		public static string Scene { get { return Engine.LoadedLevelName; } }

		public static void Wait(float seconds)
		{
			int frames = Math.Max(1, (int)Math.Round(seconds / Engine.FrameTime));
			for (int i = 0; i < frames; i++) Engine.Step();
		}

		// An object by its hierarchy path (the root's name, then the children's, slash-separated), or
		// by a bare name anywhere, the newest first.
		public static GameObject Find(string path)
		{
			string[] parts = path.Trim('/').Split('/', 2);
			foreach (GameObject root in Engine.Roots())
			{
				if (root.name != parts[0]) continue;
				Transform found = parts.Length == 1 ? root.transform : root.transform.FindChild(parts[1]);
				if (found != null) return found.gameObject;
			}
			if (parts.Length > 1) return null;
			return Engine.SceneObjects().Reverse().FirstOrDefault(go => go.name == path && go.activeInHierarchy);
		}

		static GameObject Target(string path)
		{
			GameObject go = Find(path);
			if (go == null) Console.WriteLine("[Player] no object at " + path);
			return go;
		}

		// A tap as NGUI delivers it: OnPress(true), then a frame later OnPress(false) and OnClick, to
		// the object whose collider it lands on (the object's own, else the first below it; none, the
		// object itself), and not at all where that collider is off. A tap on nothing goes to the
		// open popup whose background takes it, else to the fall-through object.
		public static void Click(string path)
		{
			GameObject go = path == null ? TopPopup() ?? UICamera.fallThrough : Target(path);
			if (go == null) return;
			Collider collider = path == null ? null : go.GetComponent<Collider>() ?? go.GetComponentsInChildren<Collider>().FirstOrDefault();
			if (collider != null && !collider.enabled)
			{
				Console.WriteLine("[Player] the collider of " + collider.gameObject.name + " is off: the tap is not delivered");
				return;
			}
			if (collider != null) go = collider.gameObject;
			go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
			Engine.Step();
			if (!go) return;
			go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
			go.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
			Engine.Step();
		}

		static GameObject TopPopup()
		{
			var root = (Obnedor.PopupRoot)UnityEngine.Object.FindObjectOfType(typeof(Obnedor.PopupRoot));
			return root == null ? null : root.transform.children.LastOrDefault(child => child.gameObject.activeSelf)?.gameObject;
		}

		public static void Send(string path, string method, string arg)
		{
			GameObject go = Target(path);
			if (go == null) return;
			go.SendMessage(method, arg, SendMessageOptions.RequireReceiver);
			Engine.Step();
		}

		public static void Pause(bool pause)
		{
			Engine.Pause(pause);
			Engine.Step();
		}

		// The screen as text: the active hierarchy, each object with its components.
		public static string Dump(string path = null)
		{
			var sb = new StringBuilder();
			IEnumerable<GameObject> roots = path == null ? Engine.Roots() : new[] { Target(path) }.Where(g => g != null);
			foreach (GameObject root in roots) Dump(root, 0, sb);
			return sb.ToString();
		}

		static void Dump(GameObject go, int depth, StringBuilder sb)
		{
			if (!go.activeSelf) return;
			sb.Append(new string(' ', depth * 2)).Append(go.name);
			string[] parts = go.components.Where(c => !(c is Transform)).Select(c => c.GetType().Name).ToArray();
			if (parts.Length > 0) sb.Append(" [").Append(string.Join(", ", parts)).Append(']');
			foreach (UIWidget w in go.GetComponents<UIWidget>())
			{
				if (w.Shown != null) sb.Append(' ').Append(w.Shown);
				if (w.color.r != 1f || w.color.g != 1f || w.color.b != 1f) sb.Append(" colour ").Append(w.color);
			}
			sb.AppendLine();
			foreach (Transform child in go.transform.children) Dump(child.gameObject, depth + 1, sb);
		}

		// One typed command; false for quit.
		public static bool Command(string line)
		{
			string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) return true;
			switch (words[0])
			{
				case "wait":
					Wait(words.Length > 1 ? float.Parse(words[1], CultureInfo.InvariantCulture) : 1f);
					break;
				case "click":
					Click(words.Length > 1 ? words[1] : null);
					break;
				case "send" when words.Length > 2:
					string[] rest = words[2].Split(' ', 2);
					Send(words[1], rest[0], rest.Length > 1 ? rest[1] : null);
					break;
				case "pause":
					Pause(true);
					break;
				case "resume":
					Pause(false);
					break;
				case "dump":
					Console.Write(Dump(words.Length > 1 ? words[1] : null));
					break;
				case "quit":
					return false;
				default:
					Console.WriteLine("[Player] commands: wait <seconds>, click [path], send <path> <Method> [arg], pause, resume, dump [path], quit");
					break;
			}
			return true;
		}
	}
}
