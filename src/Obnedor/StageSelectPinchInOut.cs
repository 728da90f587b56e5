/*
 * Pinch zoom and position fitting for the stage-select view. Start caches the viewport, draggable
 * camera and pinch components and subscribes OnPinchGesture. Unless a popup is open under the
 * common popup root, each pinch turns the gesture length into a new fullSize clamped between
 * minScale and maxScale, then passes a proposed position to FitAndOffset. FitAndOffset builds one
 * rectangle from the viewport size around that position and one from the stage widgets' bounds. It
 * then adds the offset CalcOffset derives from the two and sets the local position.
 */
using UnityEngine;

namespace Obnedor {
    /// <summary>
    /// ステージセレクトのピンチイン・アウト
    /// </summary>
    [RequireComponent(typeof (PinchInOutManager))]
    [RequireComponent(typeof (UIViewport))]
    [RequireComponent(typeof (UIDraggableCamera))]
    public class StageSelectPinchInOut :MonoBehaviour {
        /// <summary>ピンチに対応して拡縮するオブジェクト</summary>
        [SerializeField] private Transform scaleTarget = null;
        /// <summary>ステージの親オブジェクト</summary>
        [SerializeField] private GameObject dragStageRoot = null; 
        /// <summary>NGUIの器機を除いた(NGUIスクリプトがない)UIViewport</summary>
        private UIViewport viewport = null;
        /// <summary>NGUIの器機を除いた(NGUIスクリプトがない)UIDraggableCamera</summary>
        private UIDraggableCamera dragCamera;
        /// <summary>ピンチイン・アウト操作取得用</summary>
        private PinchInOutManager pinch;
        private Transform popupRoot;

        /// <summary>最大拡大率</summary>
        public float maxScale = 2.0f;
        /// <summary>最小拡大率</summary>
        public float minScale = 1.0f;

        private void Start() {
            viewport = GetComponent<UIViewport>();
            dragCamera = GetComponent<UIDraggableCamera>();
            pinch = GetComponent<PinchInOutManager>();
            popupRoot = CommonManager.GetInstance().popupRoot.transform;

            GetComponent<PinchInOutManager>().onPinchGesture += OnPinchGesture;
        }

        /// <summary>
        /// ステージにあわせる
        /// </summary>
        /// <param name="position">普通に動かせばこうなるというポジション</param>
        public void FitAndOffset(Vector3 position)
        {
            Vector3 newpos = new Vector3(position.x, position.y, 0);
            Rect viewRect = CalcViewportRect(newpos);
            Rect stageRect = CalcStageRect(dragStageRoot.transform);
            newpos += CalcOffset(viewRect, stageRect);
            transform.localPosition = newpos;
        }
        /// <summary>
        /// スクロールビューサイズを割り出す
        /// </summary>
        /// <param name="target">中心の位置</param>
        private Rect CalcViewportRect(Vector3 target) {
            Rect rect = new Rect();

            // スクロールビューサイズ(これは固定なので書いてしまう)
            float viewsizeX = Mathf.Abs(viewport.topLeft.localPosition.x) + viewport.bottomRight.localPosition.x;
            float viewsizeY = viewport.topLeft.localPosition.y + Mathf.Abs(viewport.bottomRight.localPosition.y);
            // center
            rect.center = new Vector2(target.x, target.y);
            
            // サイズ割り出し
            rect.width = viewsizeX * viewport.fullSize;
            rect.height = viewsizeY * viewport.fullSize;

            return rect;
        }
        /// <summary>
        /// スクロール範囲を割り出す
        /// </summary>
        /// <param name="target">中心位置</param>
        private Rect CalcStageRect(Transform target) {
            Rect rect = new Rect();

            // ステージサイズ
            Bounds stageBounds = NGUIMath.CalculateRelativeWidgetBounds(target);

            // center
            rect.center = stageBounds.center;

            // サイズ割り出し
            rect.width = stageBounds.size.x;
            rect.height = stageBounds.size.y;

            return rect;
        }
        /// <summary>
        /// オフセットを割り出す
        /// </summary>
        /// <param name="v">スクロールビュー</param>
        /// <param name="s">ステージ</param>
        private Vector3 CalcOffset(Rect v, Rect s) {
            Vector3 offset = new Vector3();

            // Rect.x and Rect.y are the minimum corner, so each test compares that corner shifted
            // by half the size; per axis only the first failing side sets an offset, which moves
            // the view value onto the stage value, and the axis stays 0 otherwise.
            if (v.x - v.width / 2 < s.x - s.width / 2) {
                offset.x = (s.x - s.width / 2) - (v.x - v.width / 2);
            } else if (v.x + v.width / 2 > s.x + s.width / 2) {
                offset.x = (s.x + s.width / 2) - (v.x + v.width / 2);
            }

            if (v.y - v.height / 2 < s.y - s.height / 2) {
                offset.y = (s.y - s.height / 2) - (v.y - v.height / 2);
            } else if (v.y + v.height / 2 > s.y + s.height / 2) {
                offset.y = (s.y + s.height / 2) - (v.y + v.height / 2);
            }

            return offset;
        }

        /// <summary>
        /// 拡大率を設定
        /// </summary>
        /// <param name="scale">拡大率</param>
        public void SetScale(float scale) {
            // With the defaults the zoom is held to 1 through 2; the camera scale is the zoom plus
            // 0.25 on each axis, so fullSize 1.5 gives 1.75.
            scale = Mathf.Min(scale, maxScale);
            scale = Mathf.Max(scale, minScale);
            viewport.fullSize = scale;
            dragCamera.scale = Vector3.one * (viewport.fullSize + 0.25f);
        }

        private void OnPinchGesture(float length) {
            if (popupRoot.childCount > 0) { return; }
            // A gesture length of 500 lowers fullSize by 0.1, from 1.5 to 1.4, before clamping; a
            // negative length raises it.
            float scale = viewport.fullSize - (length / 5000);
            SetScale(scale);
            // The pinch centre is normalized, so the proposed position moves at most one unit
            // toward it, and a zero centre adds nothing.
            FitAndOffset(this.transform.localPosition + new Vector3(pinch.centerPos.x, pinch.centerPos.y).normalized);
        }
    }
}
