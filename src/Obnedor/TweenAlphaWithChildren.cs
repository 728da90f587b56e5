/*
 * Tweens one alpha value and writes it to every UIWidget on the object and its children each
 * update. All of them therefore fade together to the same value.
 */
using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// 子のウィジェットも含めてアルファをトゥイーンする
	/// </summary>
	public class TweenAlphaWithChildren : UITweener
	{
		public float from = 1f;
		public float to = 1f;

		protected override void OnUpdate(float factor, bool isFinished)
		{
			float alpha = from + (to - from) * factor;
			foreach (UIWidget widget in GetComponentsInChildren<UIWidget>()) {
				widget.alpha = alpha;
			}
		}

		public static TweenAlphaWithChildren Begin(GameObject go, float duration, float alpha)
		{
			TweenAlphaWithChildren tween = go.GetComponent<TweenAlphaWithChildren>() ?? go.AddComponent<TweenAlphaWithChildren>();
			UIWidget widget = tween.GetComponentInChildren<UIWidget>();
			// Starting from the first widget's current alpha (1 if there is none) lets a new fade
			// continue where a running one stopped.
			tween.from = widget != null ? widget.alpha : 1f;
			tween.to = alpha;
			tween.duration = duration;
			tween.Play(true);
			tween.ResetToBeginning();
			return tween;
		}
	}
}
