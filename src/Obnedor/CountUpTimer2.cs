using System;
using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// カウントアップタイマー。 Counts timeCount up while running and reports every frame through
	/// onUpdate; with a limit it stops there and calls onComplete.
	/// </summary>
	public class CountUpTimer2 : MonoBehaviour
	{
		public Action<CountUpTimer2> onUpdate;
		public Action<CountUpTimer2> onComplete;
		public float timeCount;

		private float limit;
		private bool isRunning = false;

		public void TimerStart(float start, float limit = 0)
		{
			timeCount = start;
			this.limit = limit;
			isRunning = true;
		}

		/// <param name="notify">report the stopped time through onUpdate</param>
		public void TimerStop(bool notify)
		{
			isRunning = false;
			if (notify && onUpdate != null) { onUpdate(this); }
		}

		public void TimerReStart()
		{
			isRunning = true;
		}

		public void Reset()
		{
			timeCount = 0;
			isRunning = false;
		}

		void Update()
		{
			if (!isRunning) { return; }
			timeCount += Time.deltaTime;
			if (limit > 0 && timeCount >= limit) {
				timeCount = limit;
				isRunning = false;
				if (onUpdate != null) { onUpdate(this); }
				if (onComplete != null) { onComplete(this); }
				return;
			}
			if (onUpdate != null) { onUpdate(this); }
		}
	}
}
