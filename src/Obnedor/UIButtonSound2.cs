/*
 * Each click plays audioClip once through the common SE manager, unless this component is
 * disabled.
 */
using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// ボタンタップ時の効果音
	/// </summary>
	public class UIButtonSound2 : MonoBehaviour
	{
		[SerializeField] private AudioClip audioClip;

		void OnClick()
		{
			if (!enabled) { return; }
			CommonManager.GetInstance().GetOptionManager<SEManager>().PlayOneShot(audioClip);
		}
	}
}
