using System.Collections;
using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// シーン管理の基底。 A scene fades in when it starts; SceneChange fades out, closes the open
	/// popups and loads the next scene, remembering this one in PrevSceneName.
	/// </summary>
	public class SceneBase : MonoBehaviour
	{
		public static string PrevSceneName { get; set; }

		protected CommonManager commonManager
		{
			get { return CommonManager.GetInstance(); }
		}

		protected void Start()
		{
			StartCoroutine(FadeIn());
		}

		protected IEnumerator FadeIn()
		{
			yield return StartCoroutine(commonManager.Fade(0.0f));
		}

		/// <param name="fade">fade out before the change</param>
		/// <param name="param">unused: every caller passes null and hands values on in nextSceneParm</param>
		public void SceneChange(string sceneName, bool fade = true, object param = null)
		{
			StartCoroutine(Change(sceneName, fade));
		}

		private IEnumerator Change(string sceneName, bool fade)
		{
			// Never within the call: callers add to nextSceneParm after calling SceneChange.
			if (fade) {
				yield return StartCoroutine(commonManager.Fade(1.0f));
			} else {
				yield return null;
			}
			PrevSceneName = Application.loadedLevelName;
			ObnedorTools.DestroyChildren(commonManager.popupRoot.gameObject);
			Application.LoadLevel(sceneName);
		}
	}
}
