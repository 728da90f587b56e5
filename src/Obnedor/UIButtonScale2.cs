/*
 * Pressing tweens the object to scale 1.1 in x and y over 0.1 seconds, and releasing tweens it
 * back to 1. While disabled, it ignores presses.
 */
using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// ボタン押下時の拡大
	/// </summary>
	public class UIButtonScale2 : MonoBehaviour
	{
		private const float PRESSED_SCALE = 1.1f;
		private const float DURATION = 0.1f;

		void OnPress(bool isPressed)
		{
			if (!enabled) { return; }
			float scale = isPressed ? PRESSED_SCALE : 1f;
			TweenScale.Begin(gameObject, DURATION, new Vector3(scale, scale, 1f));
		}
	}
}
