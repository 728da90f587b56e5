using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// チュートリアル。 Tutorials are switched off: PlayerPrefsManager.IsFinishTutorial is always
	/// true, so the scene never enables this.
	/// </summary>
	public class TutorialFinish : MonoBehaviour
	{
	}
}
