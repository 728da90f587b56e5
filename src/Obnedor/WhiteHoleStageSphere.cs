/*
 * A stage sphere that leads to the area select scene instead of a stage popup. Its collider is
 * switched off unless the play-stage tutorial is done and a further area is open.
 */
using UnityEngine;
using ShanghaiLib;

namespace Obnedor
{
    /// <summary>
    /// エリア選択への切り替えボタン
    /// </summary>
    public class WhiteHoleStageSphere : StageSphereBase
    {
        protected override void UpdateView()
        {
            ShanghaiStatus shanghaiStatus = UserDataUtil.GetShanghaiStatus();

            bool isFinishTutorial = PlayerPrefsManager.IsFinishTutorial(PlayerPrefsManager.TutorialType.PlayStage);
            // エリア解放状況
            int areaIndex = StageDataUtil.GetConstellationIndex(shanghaiStatus.CurrentArea);
            // For example, with the current area at constellation index 2, an AreaOpenCounter of 3
            // keeps the button active and 2 disables it.
            bool isOpenNewArea = areaIndex < shanghaiStatus.AreaOpenCounter;
            
            // チュートリアルを終了していない or 解放すべきエリアがない時はボタン無効化
            if (!isFinishTutorial || !isOpenNewArea) {
                DisableCollider();
            }
        }

        /// <summary>
        /// Overrides the base click, so this sphere skips the stamina check and the stage select
        /// popup.
        /// </summary>
        protected override void OnClick()
        {
            GoToAreaSelectScene();
        }

        private void DisableCollider() {
            var tf = transform.FindChild("SphereSprite");
            var collider = tf.GetComponent<Collider>();
            collider.enabled = false;
        }

        private void GoToAreaSelectScene() {
            var scene = ObnedorTools.FindObject<StageSelectVer2SceneManager>();
            scene.SceneChange("AreaSelect", true);
        }
    }
}
