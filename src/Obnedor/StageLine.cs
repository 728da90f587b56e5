/*
 * Line sprite joining two stage spheres. On the first Update it moves to From, turns toward To and
 * stretches along x to reach it, so From and To must be set before that frame. InitAnim collapses
 * the front light line, and PlayLightAnim grows it back through its TweenScale.
 */
using UnityEngine;

namespace Obnedor
{
	//地続き星をつなぐラインの光点滅
	public class StageLine : MonoBehaviour {

		[SerializeField]
		private UISprite frontLine;
		[SerializeField]
		private UISprite backLine;
        
		private bool isFinishInit = false;
    
        public System.Action OnFinishAnimation {
            // Replaces the front tween's finish callback; the given action is null-checked when
            // the tween ends.
            set {
                var tween = frontLine.GetComponent<TweenScale>();
                tween.SetOnFinished(() => {
		            if (value != null) {
		                value();
		            }
		        });
            }
        }

		private void Update() {
			if (!isFinishInit) {
				Init();
				isFinishInit = true;
			}
		}

		private void Init() {
			transform.localPosition = From.localPosition;

			//切り終わりの角度を求める
			Vector3 diff = To.localPosition - From.localPosition;
			float angle = Vector3.Angle(diff, Vector3.right);
			Vector3 cross = Vector3.Cross(diff.normalized, Vector3.right);
			// The angle is unsigned, so the sign of the cross product's z picks the turn
			// direction. For To straight above From, z is -1 and the line turns +90 about forward.
			if (cross.z >= 0) {
				transform.localRotation = Quaternion.AngleAxis(angle, Vector3.back);
			} else {
				transform.localRotation = Quaternion.AngleAxis(angle, Vector3.forward);
			}

			//切るのはz軸のみでOK
			diff.z = 0;

			Vector3 scale = transform.localScale;
			// Scale is the distance over the back sprite's width: 200 units with a 100-wide sprite
			// gives x = 2.
			scale.x = diff.magnitude / backLine.width;
			transform.localScale = scale;
		}

		//---------- アニメーション関係 ----------

		public void EnableLight() {
			frontLine.gameObject.SetActive(true);
		}

		public void DisableLight() {
			frontLine.gameObject.SetActive(false);
		}

		public void InitAnim() {
			Vector3 scale = frontLine.transform.localScale;
			scale.x = 0;
			frontLine.transform.localScale = scale;
		}

		public void PlayLightAnim() {
			var tween = frontLine.GetComponent<TweenScale>();
			tween.enabled = true;
		}

		//---------- プロパティ ----------

		public Transform From { get; set; }
		public Transform To { get; set; }
	}

}
