using System;
using System.Collections;
using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// ウィンドウ。 Close plays the closing animation, removes the window from its parent and then
	/// calls onCloseFinish.
	/// </summary>
	public class UIWindow : MonoBehaviour
	{
		private const float ANIMATION_TIME = 0.2f;

		public Action<UIWindow> onCloseFinish;

		private bool isClosing = false;

		public void Close()
		{
			if (isClosing) { return; }
			isClosing = true;
			TweenScale.Begin(gameObject, ANIMATION_TIME, new Vector3(0.8f, 0.8f, 1f));
			StartCoroutine(FinishClose());
		}

		private IEnumerator FinishClose()
		{
			yield return new WaitForSeconds(ANIMATION_TIME);
			NGUITools.Destroy(gameObject);
			if (onCloseFinish != null) { onCloseFinish(this); }
		}
	}
}
