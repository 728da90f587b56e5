/*
 * Interpolates the from/to Euler-angle vectors before converting, so a tween such as 10 to 350
 * degrees turns the long way.
 */
using UnityEngine;

//360度回転できるクラス
[AddComponentMenu("NGUI/Tween/360Rotation")]
public class MyTweenRotation : TweenRotation {
	protected override void OnUpdate (float factor, bool isFinished) { cachedTransform.localRotation = Quaternion.Euler(Vector3.Slerp(from, to, factor)); }
}
