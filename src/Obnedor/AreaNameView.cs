/*
 * Shows the selected area's name and sprite, redrawing both whenever SelectArea is assigned. On
 * the area button click it clears AreaClearFlg and then switches the stage select scene to
 * "AreaSelect".
 */
using UnityEngine;
using ShanghaiLib;

namespace Obnedor
{
    public class AreaNameView : MonoBehaviour
    {
        [SerializeField]
        private UILabel currentAreaNameLabel;
        [SerializeField]
        private UISprite currentJunishiSprite;

        private SELECTED_AREA selectArea;

        public SELECTED_AREA SelectArea
        {
            get { return selectArea; }
            // Every assignment redraws, even when the value is unchanged, so the label and sprite
            // always match the last area set.
            set
            {
                selectArea = value;
                UpdateView();
            }
        }

        private void UpdateView()
        {
            currentAreaNameLabel.text = StageDataUtil.GetAreaName(SelectArea);
            currentJunishiSprite.spriteName = StageDataUtil.GetConstellationSpriteName(SelectArea);
        }

        private void OnClickAreaButton()
        {
            ShanghaiStatus shanghaiStatus = UserDataUtil.GetShanghaiStatus();
            shanghaiStatus.AreaClearFlg = false;

            StageSelectVer2SceneManager scene = ObnedorTools.FindObject<StageSelectVer2SceneManager>();
            scene.SceneChange("AreaSelect", true);
        }
    }
}
