/*
 * Toggles the table background between 3D and flat view, keeping OptionManager.Instance.Is3dView
 * and a button tween in step.
 */
using UnityEngine;

namespace Obnedor
{
    /// <summary>
    /// 卓の背景を變更ボタン
    /// </summary>
    public class ChangeBackgroundButton : MonoBehaviour
    {
        [SerializeField]
        private TweenPosition enable3dButtonTween;

        private bool isEnable3d;

        private void Start()
        {
            isEnable3d = OptionManager.Instance.Is3dView;
            SetEnable3d(isEnable3d);
        }

        private void OnClickChangeBackgroundButton()
        {
            SetEnable3d(!isEnable3d);
        }

        private void SetEnable3d(bool enable)
        {
            isEnable3d = enable;
            OptionManager.Instance.Is3dView = isEnable3d;
            // The tween is enabled again before playing so it also runs after an earlier finish.
            // Play(true) runs it forward for 3D on, and Play(false) runs it backward for off.
            enable3dButtonTween.enabled = true;
            enable3dButtonTween.Play(isEnable3d);
        }
    }
}
