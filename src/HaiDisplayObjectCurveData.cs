/*
 * Asset holding the curve, colour and duration for the refusal tap tween.
 */
using UnityEngine;

public class HaiDisplayObjectCurveData : ScriptableObject
{
	public AnimationCurve curve;
	public Color color;
	public float time;
}
