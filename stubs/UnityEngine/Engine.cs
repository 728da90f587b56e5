// The engine stand-in's own loop (not a Unity type): the scene's objects, the life cycle called by
// name as Unity does, coroutines on simulated time, end-of-frame destruction and scene loads through
// the host's scene table. The Player (the host) drives it one frame at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
	internal static class Engine
	{
		internal const float FrameTime = 1f / 30f;

		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Object> toDestroy = new List<Object>();
		static readonly List<MonoBehaviour> pendingAwake = new List<MonoBehaviour>();
		static readonly List<Task> requests = new List<Task>();
		static readonly Dictionary<(Type, string), MethodInfo[]> methods = new Dictionary<(Type, string), MethodInfo[]>();
		static int building;
		static readonly List<(string, bool)> scenesToLoad = new List<(string, bool)>();

		internal static int Frame;
		internal static float Time;
		internal static bool BuildingAsset;
		internal static string LoadedLevelName = "";

		// The host's scene table: a scene name and the builder that makes its objects.
		internal static Func<string, Action> SceneTable = name => null;

		internal static void Reset()
		{
			// What a script still holds from the last run is gone, as with a new process.
			foreach (GameObject go in objects)
			{
				foreach (Component c in go.components) c.destroyed = true;
				go.destroyed = true;
			}
			objects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			toDestroy.Clear();
			pendingAwake.Clear();
			requests.Clear();
			building = 0;
			scenesToLoad.Clear();
			Frame = 0;
			Time = 0f;
			BuildingAsset = false;
			LoadedLevelName = "";
			Resources.cache.Clear();
			PlayerPrefs.values = null;
		}

		internal static IEnumerable<GameObject> SceneObjects()
		{
			return objects.Where(o => !o.destroyed).ToArray();
		}

		internal static IEnumerable<GameObject> Roots()
		{
			return SceneObjects().Where(o => o.transform.parentInternal == null);
		}

		internal static void Register(GameObject go)
		{
			if (!go.isAsset) objects.Add(go);
		}

		// Objects made inside build() are a scene's or a copy's: their scripts wake together at the end.
		internal static void Build(Action build)
		{
			building++;
			try { build(); }
			finally { building--; }
			if (building > 0) return;
			MonoBehaviour[] woken = pendingAwake.ToArray();
			pendingAwake.Clear();
			foreach (MonoBehaviour mb in woken)
			{
				if (!mb.destroyed && !mb.awoken && mb.gameObject.activeInHierarchy) Awake(mb);
			}
		}

		internal static void Added(Component c)
		{
			if (!(c is MonoBehaviour mb) || c.gameObject.isAsset) return;
			behaviours.Add(mb);
			if (building > 0) pendingAwake.Add(mb);
			else if (c.gameObject.activeInHierarchy) Awake(mb);
		}

		static void Awake(MonoBehaviour mb)
		{
			mb.awoken = true;
			Call(mb, "Awake", null, false);
			if (!mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy) OnEnable(mb);
		}

		static void OnEnable(MonoBehaviour mb)
		{
			mb.onEnableCalled = true;
			Call(mb, "OnEnable", null, false);
		}

		static void OnDisable(MonoBehaviour mb)
		{
			mb.onEnableCalled = false;
			Call(mb, "OnDisable", null, false);
		}

		static IEnumerable<MonoBehaviour> BehavioursUnder(GameObject go)
		{
			foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray()) yield return mb;
			foreach (Transform child in go.transform.children.ToArray())
			{
				foreach (MonoBehaviour mb in BehavioursUnder(child.gameObject)) yield return mb;
			}
		}

		internal static void ActiveChanged(GameObject go, bool nowActive)
		{
			if (building > 0 || go.isAsset) return;
			foreach (MonoBehaviour mb in BehavioursUnder(go).ToArray())
			{
				if (mb.destroyed || mb.gameObject.activeInHierarchy != nowActive) continue;
				if (nowActive)
				{
					if (!mb.awoken) Awake(mb);
					else if (mb.enabled && !mb.onEnableCalled) OnEnable(mb);
				}
				else
				{
					if (mb.onEnableCalled) OnDisable(mb);
					StopAll(mb);
				}
			}
		}

		internal static void EnabledChanged(MonoBehaviour mb, bool enabled)
		{
			if (!mb.awoken || mb.gameObject.isAsset || !mb.gameObject.activeInHierarchy) return;
			if (enabled && !mb.onEnableCalled) OnEnable(mb);
			else if (!enabled && mb.onEnableCalled) OnDisable(mb);
		}

		internal static void Destroy(Object obj)
		{
			if (!ReferenceEquals(obj, null) && !toDestroy.Contains(obj)) toDestroy.Add(obj);
		}

		static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			if (obj is GameObject go)
			{
				foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				foreach (Component c in go.components.ToArray()) DestroyNow(c);
				go.transform.parentInternal?.children.Remove(go.transform);
				objects.Remove(go);
			}
			else if (obj is MonoBehaviour mb)
			{
				if (mb.onEnableCalled) OnDisable(mb);
				if (mb.awoken) Call(mb, "OnDestroy", null, false);
				StopAll(mb);
				behaviours.Remove(mb);
			}
			if (obj is Component comp) comp.gameObject.components.Remove(comp);
			obj.destroyed = true;
		}

		internal static void LoadLevel(string name, bool additive)
		{
			scenesToLoad.Add((name, additive));
		}

		// Builds a scene now: the table's builder runs inside Build so Awake comes once all is made.
		static void LoadNow(string name, bool additive)
		{
			Action build = SceneTable(name);
			if (build == null)
			{
				Console.WriteLine("[Player] scene \"" + name + "\" is not in the scene table yet; staying in \"" + LoadedLevelName + "\"");
				return;
			}
			Console.WriteLine("[Player] loading scene \"" + name + "\"" + (additive ? " (additive)" : ""));
			if (!additive)
			{
				foreach (GameObject root in Roots().ToArray())
				{
					if (!root.keepOnLoad) DestroyNow(root);
				}
				LoadedLevelName = name;
			}
			Build(build);
		}

		internal static void LoadFirst(string name)
		{
			LoadNow(name, false);
		}

		internal static void Step()
		{
			WaitForRequests();
			Frame++;
			// The first frame stays at time 0 and each later frame adds FrameTime, so frame 4 is
			// at 0.1 s, unlike Unity, which measures the real time that has passed between frames.
			if (Frame > 1) Time += FrameTime;
			bool any = true;
			while (any)
			{
				any = false;
				foreach (MonoBehaviour mb in behaviours.ToArray())
				{
					if (mb.started || !mb.awoken || !Live(mb)) continue;
					mb.started = true;
					any = true;
					object result = Call(mb, "Start", null, false);
					if (result is IEnumerator routine) StartCoroutine(mb, routine, null);
				}
			}
			foreach (MonoBehaviour mb in behaviours.ToArray())
			{
				if (mb.started && Live(mb)) Call(mb, "Update", null, false);
			}
			RunCoroutines();
			foreach (MonoBehaviour mb in behaviours.ToArray())
			{
				if (mb.started && Live(mb)) Call(mb, "LateUpdate", null, false);
			}
			while (toDestroy.Count > 0)
			{
				Object obj = toDestroy[0];
				toDestroy.RemoveAt(0);
				DestroyNow(obj);
			}
			while (scenesToLoad.Count > 0)
			{
				var (name, additive) = scenesToLoad[0];
				scenesToLoad.RemoveAt(0);
				LoadNow(name, additive);
			}
		}

		static bool Live(MonoBehaviour mb)
		{
			return !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy;
		}

		internal static void Pause(bool pause)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
			{
				if (!mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, "OnApplicationPause", pause, true);
			}
		}

		// ---- calls by name ----

		static MethodInfo[] Find(Type type, string name)
		{
			if (methods.TryGetValue((type, name), out MethodInfo[] found)) return found;
			found = new MethodInfo[0];
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition).ToArray();
				if (found.Length > 0) break;
			}
			methods[(type, name)] = found;
			return found;
		}

		internal static bool Has(MonoBehaviour mb, string name)
		{
			return Find(mb.GetType(), name).Length > 0;
		}

		// Calls a script's method by name, as Unity does; what it throws is logged and the game goes on.
		internal static object Call(MonoBehaviour mb, string name, object arg, bool hasArg)
		{
			MethodInfo[] found = Find(mb.GetType(), name);
			if (found.Length == 0) return null;
			MethodInfo m = found.FirstOrDefault(x => x.GetParameters().Length == (hasArg ? 1 : 0)) ?? found[0];
			object[] args = new object[m.GetParameters().Length];
			if (args.Length == 1)
			{
				Type p = m.GetParameters()[0].ParameterType;
				if (arg != null && !p.IsInstanceOfType(arg) && arg is IConvertible) arg = Convert.ChangeType(arg, p);
				args[0] = arg ?? (p.IsValueType ? Activator.CreateInstance(p) : null);
			}
			try
			{
				return m.Invoke(mb, args);
			}
			catch (TargetInvocationException e)
			{
				LogException(e.InnerException);
				return null;
			}
		}

		internal static void LogException(Exception e)
		{
			Console.WriteLine(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
		}

		internal static bool Message(MonoBehaviour mb, string name, object value)
		{
			if (!Has(mb, name)) return false;
			object result = Call(mb, name, value, value != null);
			if (result is IEnumerator routine) StartCoroutine(mb, routine, null);
			return true;
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
		{
			if (routine == null) return null;
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = owner, routine = routine, methodName = name };
			owner.coroutines.Add(c);
			coroutines.Add(c);
			Advance(c);
			return c;
		}

		static void Advance(Coroutine c)
		{
			bool more;
			try
			{
				more = c.routine.MoveNext();
			}
			catch (Exception e)
			{
				LogException(e);
				more = false;
			}
			if (!more)
			{
				c.done = true;
				Finish(c);
				return;
			}
			c.waitingOn = c.routine.Current;
			c.resumeFrame = Frame + 1;
			if (c.waitingOn is WaitForSeconds w) c.resumeTime = Time + w.seconds;
		}

		static bool Ready(Coroutine c)
		{
			switch (c.waitingOn)
			{
				case Coroutine nested: return nested.done;
				case WWW www: return www.isDone;
				// The small slack lets a wait that spans a whole number of frames still resume on
				// time despite float rounding. For example, 0.1 s started at time 0 resumes on
				// frame 4, after three steps of 1/30 s.
				case WaitForSeconds _: return Frame >= c.resumeFrame && Time >= c.resumeTime - 1E-4f;
				default: return Frame >= c.resumeFrame;
			}
		}

		static void RunCoroutines()
		{
			bool progressed = true;
			while (progressed)
			{
				progressed = false;
				foreach (Coroutine c in coroutines.ToArray())
				{
					if (c.done || !coroutines.Contains(c) || !Ready(c)) continue;
					Advance(c);
					progressed = true;
				}
			}
		}

		internal static void Finish(Coroutine c)
		{
			coroutines.Remove(c);
			c.owner.coroutines.Remove(c);
		}

		static void StopAll(MonoBehaviour mb)
		{
			foreach (Coroutine c in mb.coroutines.ToArray()) Finish(c);
		}

		// ---- requests in flight: a frame starts once they are answered, so runs repeat ----

		internal static void Track(Task request)
		{
			requests.Add(request);
		}

		static void WaitForRequests()
		{
			if (requests.Count == 0) return;
			// Unlike Unity, where a request completes while frames keep running, the frame waits
			// here for up to 30 seconds for all requests together. A failed request's exception is
			// swallowed, and a request still running after the wait stays tracked for the next
			// frame.
			try { Task.WaitAll(requests.ToArray(), TimeSpan.FromSeconds(30)); }
			catch (AggregateException) { }
			requests.RemoveAll(r => r.IsCompleted);
		}
	}
}
