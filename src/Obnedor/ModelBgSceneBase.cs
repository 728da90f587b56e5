/*
 * Base for background scenes: PlayAnim plays the legacy Animation or, without one, fires
 * OnFinishAnimEvent at once. SkipAnim jumps every animation state to its end, and subclasses
 * implement Load.
 */
using UnityEngine;
using System;

namespace Obnedor {
public abstract class ModelBgSceneBase : MonoBehaviour
{
	public Action OnFinishAnimEvent {get;set;}
	public void PlayAnim () {
		if (animation == null) {
			OnFinishCameraAnim();
			return;
		}
		animation.Play();
	}
	public void SkipAnim () {
		if (animation == null) {
			return;	
		}
		foreach (AnimationState animState in animation) {
			animState.normalizedTime = 1;
		}
	}

	public void OnFinishCameraAnim()
	{
		if (OnFinishAnimEvent != null) {
			OnFinishAnimEvent();
		}
	}

	public abstract void Load (Action callback);


}
}
