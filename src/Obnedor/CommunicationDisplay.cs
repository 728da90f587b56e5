/*
 * Sets every icon to one shared, randomly chosen stage area sprite at startup. It does so again
 * each time OnFinishAnimation is called, which also restarts every tween on those icons.
 */
using UnityEngine;

namespace Obnedor {
public class CommunicationDisplay : MonoBehaviour
{

	const string BASE_SPRITE_NAME = "stage_select_area_{0:D3}";
	
	[SerializeField]
	UISprite[] icons;

	// Use this for initialization
	void Start ()
	{
		ChangeSprites();
	}

	public void OnFinishAnimation () {
		ChangeSprites();
		ResetTweens();

	}

	void ChangeSprites () {
		// Integer Range excludes the upper bound, so the value is 0–11; with the D3 format, 7
		// becomes stage_select_area_007.
		int randomInt = UnityEngine.Random.Range(0,12);

		foreach(UISprite icon in icons) {
			icon.spriteName = string.Format(BASE_SPRITE_NAME, randomInt);
		}

	}

	void ResetTweens () {
		foreach(UISprite icon in icons) {
			UITweener[] tweens = icon.GetComponents<UITweener>();
			foreach (UITweener tween in tweens) {
				tween.ResetToBeginning();
				tween.PlayForward();
			}
		}
	}

}
}
