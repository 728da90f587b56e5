/*
 * Base for the stage select spheres: assigning StageData redraws the subclass through UpdateView,
 * and a click by default leads to OnSelectStage. OnSelectStage opens either the stamina shortage
 * popup or, through a coroutine, the stage select popup. The shortage popup's left-button close
 * starts that coroutine as well. For a stage already cleared, the popup receives a cloned column
 * from the area's boss data rather than the sphere's own data.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ShanghaiLib;

namespace Obnedor
{
    /// <summary>
    /// ステージ選択で使う球体の基底クラス
    /// </summary>
    public abstract class StageSphereBase : MonoBehaviour
    {
        protected StageDataColumn stageData;
        
        public StageDataColumn StageData
        {
            get { return stageData; }
            set
            {
                stageData = value;
                UpdateView();
            }
        }

        /// <summary>
        /// Only compared with 0 and 1 here: 0 makes selection need one stamina point, and 1 marks
        /// the popup as purchased.
        /// </summary>
        public int Purchased { get; set; }

        protected abstract void UpdateView();

        protected virtual void OnClick()
        {
            OnSelectStage();
        }

        public void OnSelectStage() {
            // スタミナ足りねば自然回復待ちへ誘導
            if (Purchased == 0 && !UserDataUtil.IsSufficientStamina(1)) {
                OpenShortageStaminaPopup();
                return;
            }
            StartCoroutine(OpenStageSelectPopup());
        }


        /// <summary>
        /// ステージ選択ポップアップを開く
        /// </summary>
        /// <returns>The stage select popup.</returns>
        private IEnumerator OpenStageSelectPopup()
        {
            StageSelectVer2SceneManager scene = ObnedorTools.FindObject<StageSelectVer2SceneManager>();
            scene.EnableTouchBlocker(true);
            // 出現の演出を終わらせるくらいの時間を待つ
            yield return new WaitForSeconds(0.03f);
            StageSelectPopup popup = PopupUtil.CreatePopup<StageSelectPopup>();
            popup.IsPurchased = Purchased == 1;
            if (this.StageData.isCleared == false)
            {
                popup.StageDataColumn = this.StageData;
            }
            else //ダミーのデーター、クリアしていないデーターを作成する。
            {
                List<StageDataColumn> BossDataColumn = new List<StageDataColumn>();
                DataManager dataManager = CommonManager.GetInstance().GetOptionManager<DataManager>();
                // The boss prefab is chosen by the one-based constellation index of the current
                // area, e.g. index 0 loads "Prefabs/Shanghai/BossData1".
                int areaIndex = StageDataUtil.GetConstellationIndex(dataManager.CurrentArea) + 1;
                global::StageManager stagemanager = null;
                stagemanager = ObnedorTools.CreateFromResourcePrefabInParent<StageManager>("Prefabs/Shanghai/BossData" + areaIndex, gameObject);
                // Works on an instantiated copy of the boss StageData, which is destroyed again
                // once the matching columns are cloned.
                global::StageData sd = Object.Instantiate(stagemanager.stagedata) as global::StageData;
                foreach (StageDataColumn sdc in sd.StageList)
                {
                    if (sdc.StageNum == this.StageData.StageNum)
                    {
                        BossDataColumn.Add(sdc.Clone() as StageDataColumn);
                    }
                }
                // The columns are copies, so the loaded boss data is no longer needed.
                Object.Destroy(stagemanager.gameObject);
                Object.Destroy(sd);
                // When several columns share the StageNum, the last one is used and shown as
                // cleared with Mode 0. With no match, the sphere's own data is passed instead.
                if (BossDataColumn.Count > 0)
                {
                    BossDataColumn[BossDataColumn.Count - 1].isCleared = true;
                    BossDataColumn[BossDataColumn.Count - 1].Mode = 0;
                    popup.StageDataColumn = BossDataColumn[BossDataColumn.Count - 1];
                }
                else
                {
                    popup.StageDataColumn = this.StageData;
                }
                
            }
        }

        /// <summary>
        /// スタミナ不足状況に陥った時、自然回復するまでの待ち通知ポップアップ
        /// </summary>
        private void OpenShortageStaminaPopup() {
            ShanghaiStatus shanghaiStatus = UserDataUtil.GetShanghaiStatus();
            ShortageStaminaPopup popup = PopupUtil.CreatePopup<ShortageStaminaPopup>();
            popup.ShanghaiStatus = shanghaiStatus;
            // Registered for the left button only: after that close it starts the stage select
            // popup coroutine again, then refreshes this popup and the scene's status display.
            popup.OnLeftButtonCloseFinish = () => {
                // スタミナ回復の事後自動発火処理
                StartCoroutine(OpenStageSelectPopup());
                popup.UpdateView();

                var scene = ObnedorTools.FindObject<StageSelectVer2SceneManager>();
                scene.UpdateStatusView();
            };
            // With OnCloseFinish cleared, closing the popup any other way has no follow-up action.
            popup.OnCloseFinish = null;
        }
    }
}
