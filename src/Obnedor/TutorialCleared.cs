using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// チュートリアル。 Tutorials are switched off: PlayerPrefsManager.IsFinishTutorial is always
	/// true, so the scene never enables this.
	/// </summary>
	public class TutorialCleared : MonoBehaviour
	{
		/// <summary>
		/// タップ判定を無効にする
		/// </summary>
		public void DisableCollider()
		{
			foreach (Collider c in GetComponentsInChildren<Collider>()) {
				c.enabled = false;
			}
		}
	}
}
