using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// 効果音管理。 Muting is the player's option (option.dat).
	/// </summary>
	public class SEManager : MonoBehaviour
	{
		public bool muteFlag
		{
			get { return !OptionManager.Instance.IsPlayingSe; }
			set { OptionManager.Instance.IsPlayingSe = !value; }
		}

		public void PlayOneShot(AudioClip clip)
		{
			if (muteFlag || clip == null) { return; }
			Debug.Log("[SE] " + clip.name);
		}
	}
}
