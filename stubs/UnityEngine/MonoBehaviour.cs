// Stand-in for UnityEngine.MonoBehaviour and coroutines: StartCoroutine runs to the first yield at once,
// then the engine resumes it after null (next frame), WaitForSeconds (simulated time), a nested
// Coroutine, or a WWW that is done.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;
		internal bool onEnableCalled;
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Engine.StartCoroutine(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return Engine.StartCoroutine(this, (IEnumerator)Engine.Call(this, methodName, null, false), methodName);
		}

		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.methodName == methodName) Engine.Finish(c);
			}
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal string methodName;
		internal IEnumerator routine;
		internal object waitingOn;
		internal int resumeFrame;
		internal float resumeTime;
		internal bool done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
}
