/*
 * Each frame count advances by MaxCount per COUNT_UP_TIME seconds, so any MaxCount takes about one
 * second. Until it arrives, the label shows the integer part.
 */
using System;
using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// 0 から MaxCount まで数え上げるラベル。 FinishCountUpEvent runs when the count arrives, also
	/// after Skip.
	/// </summary>
	public class CountUpLabel : MonoBehaviour
	{
		private const float COUNT_UP_TIME = 1.0f;

		[SerializeField] private UILabel countLabel;

		private float count;
		private bool isPlaying = false;

		public int MaxCount { get; set; }

		public Action FinishCountUpEvent { get; set; }

		public void PlayAnimation()
		{
			count = 0;
			countLabel.text = "0";
			isPlaying = true;
		}

		public void Skip()
		{
			// Skip before PlayAnimation or after the finish does nothing, so FinishCountUpEvent
			// fires once per play.
			if (!isPlaying) { return; }
			count = MaxCount;
			Finish();
		}

		void Update()
		{
			if (!isPlaying) { return; }
			// With MaxCount 300 at 60 fps each frame adds 5, so 300 arrives after 60 frames. With
			// MaxCount 0 the first Update finishes at once.
			count += MaxCount * Time.deltaTime / COUNT_UP_TIME;
			if (count >= MaxCount) {
				Finish();
				return;
			}
			countLabel.text = ((int)count).ToString();
		}

		private void Finish()
		{
			isPlaying = false;
			countLabel.text = MaxCount.ToString();
			if (FinishCountUpEvent != null) { FinishCountUpEvent(); }
		}
	}
}
