/*
 * Moves the sky against the camera at small fixed ratios whenever the camera's local position
 * changes.
 */
using UnityEngine;

namespace Obnedor
{
	public class StageSelectBg : MonoBehaviour {

		[SerializeField]
		private GameObject sky;
		[SerializeField]
		private StageSelectPinchInOut viewportCamera;

		private Vector3 oldCameraPos = Vector3.zero;

		void Update () {
			if (oldCameraPos != viewportCamera.transform.localPosition) {
				Vector3 pos = viewportCamera.transform.localPosition;
				// Example: a camera at (1000, 200) puts the sky at (-1, -10, 8.6).
				sky.transform.localPosition = new Vector3(pos.x * -0.001f, pos.y * -0.05f, 8.6f);

				oldCameraPos = viewportCamera.transform.localPosition;
			}
		}
	}
}
