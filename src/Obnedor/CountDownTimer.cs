/*
 * The countdown runs in Update only between TimerStart and either TimerStop or zero. TimerStop
 * never calls onComplete, and TimerStart with zero or less completes on the next frame.
 */
using System;
using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// カウントダウンタイマー。 Counts timeCount down to zero and then calls onComplete once.
	/// </summary>
	public class CountDownTimer : MonoBehaviour
	{
		public float timeCount { get; private set; }

		public Action<CountDownTimer> onComplete { get; set; }

		private bool isRunning = false;

		public void TimerStart(float seconds)
		{
			timeCount = seconds;
			isRunning = true;
		}

		public void TimerStop(bool reset)
		{
			isRunning = false;
			if (reset) { timeCount = 0; }
		}

		private void Update()
		{
			if (!isRunning) { return; }
			timeCount = Mathf.Max(timeCount - Time.deltaTime, 0);
			if (timeCount > 0) { return; }
			// isRunning is cleared before the callback, so onComplete may call TimerStart to
			// restart the timer.
			isRunning = false;
			if (onComplete != null) { onComplete(this); }
		}
	}
}
