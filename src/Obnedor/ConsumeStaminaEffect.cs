/*
 * Toggles a set of stamina icons and plays this object's Animation after switching each icon's
 * texture to an additive particle shader. When FinishAnimation is called, it reports completion
 * through an optional callback.
 */
using UnityEngine;
using System;

namespace Obnedor {
public class ConsumeStaminaEffect : MonoBehaviour {

	[SerializeField]
	UnityEngine.GameObject[] frontStaminaIcons;

	public bool IsActive {set{UpdateView(value);}}
	public void UpdateView (bool isActive) {
		foreach (GameObject stamina in frontStaminaIcons) {
			stamina.SetActive(isActive);
		}
	}

	public Action FinishAnimationEvent {get;set;}

	public void PlayAnimation () {
		foreach (GameObject stamina in frontStaminaIcons) {
			UITexture texture = stamina.GetComponent<UITexture>();
			texture.shader = Shader.Find("Mobile/Particles/Additive");
		}
		this.GetComponent<Animation>().Play();
	}

	public void FinishAnimation () {
		if (FinishAnimationEvent != null) {
			FinishAnimationEvent();
		}
	}
	
}
}
