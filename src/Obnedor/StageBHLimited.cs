/*
 * Exit handler for the retry-limit window: it notifies the scene through EmptyBHCount when one is
 * found, then closes the window.
 */
using UnityEngine;

namespace Obnedor
{
	[RequireComponent (typeof(UIWindow))]
	public class StageBHLimited : MonoBehaviour {
		private void OnExitButtonClick() {
			UIWindow window = GetComponent<UIWindow>();

			// NOTE: EventListenerの処理を始める前にSceneBaseのフラグを初期化
			SceneBase scene = ObnedorTools.FindObject<SceneBase>();
			if (scene != null) {
				scene.SendMessage("EmptyBHCount");
			}

			window.Close();
		}
	}
}
