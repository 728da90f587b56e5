using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// 子のウィジェットの色を目標色へ行って戻す (tinted by the target colour at the middle of the
	/// tween, back to each widget's own colour at the end)
	/// </summary>
	public class TweenColorMultipleWithChildren : UITweener
	{
		private Color color;
		private UIWidget[] widgets;
		private Color[] baseColors;

		protected override void OnUpdate(float factor, bool isFinished)
		{
			float t = 1f - Mathf.Abs(factor * 2f - 1f);
			for (int i = 0; i < widgets.Length; i++) {
				if (widgets[i] != null) {
					widgets[i].color = Color.Lerp(baseColors[i], color, t);
				}
			}
		}

		public static TweenColorMultipleWithChildren Begin(GameObject go, float duration, Color color)
		{
			TweenColorMultipleWithChildren tween = go.AddComponent<TweenColorMultipleWithChildren>();
			tween.color = color;
			tween.widgets = go.GetComponentsInChildren<UIWidget>();
			tween.baseColors = new Color[tween.widgets.Length];
			for (int i = 0; i < tween.widgets.Length; i++) {
				tween.baseColors[i] = tween.widgets[i].color;
			}
			tween.duration = duration;
			tween.Play(true);
			tween.ResetToBeginning();
			return tween;
		}
	}
}
