using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// タッチエフェクト。 With IsManual the scene plays the effect itself (PlayEffect) instead of on
	/// every tap.
	/// </summary>
	public class TouchEffectManager : MonoBehaviour
	{
		[SerializeField] private GameObject effect;

		private bool isEnable = true;

		public bool IsManual { get; set; }

		public void EnableTouchEffect(bool enable)
		{
			isEnable = enable;
		}

		public bool CanPlayed()
		{
			return isEnable;
		}

		public void PlayEffect()
		{
			if (!isEnable) { return; }
			effect.SetActive(false);
			effect.SetActive(true);
		}
	}
}
