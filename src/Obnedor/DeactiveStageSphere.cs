/*
 * Sphere view for stages not yet reachable. UpdateView tints the sprite with a color derived from
 * the stage number, enlarges semi-boss stages, then applies the MOUSE-area purchase mark.
 */
using UnityEngine;

namespace Obnedor
{
	//不活性ステージの天体のクラス
	public class DeactiveStageSphere : StageSphereBase {
		
		[SerializeField]
		private UISprite sphereSprite;
		[SerializeField]
		private GameObject purchaseMark;

		// 天体のビューを更新する
		protected override void UpdateView() {
			sphereSprite.color = StageDataUtil.CalcConstellationColor(StageData.StageNum);
			if (StageDataUtil.IsSemiBossStage(stageData.StageNum)) {
				OnSemiBossView();
			}
			SetPurchaseMark();
		}
		
		private void OnSemiBossView() {
			// Semi-boss spheres draw at 1.5 times size in x and y; z stays 1.
			sphereSprite.transform.localScale = new Vector3(1.5f, 1.5f, 1f);
		}

		//mousenoステージ購入ステージまでの課金ステージマーク
		private void SetPurchaseMark() {
			ShanghaiStatus shanghaiStatus = UserDataUtil.GetShanghaiStatus();
			int purchasedStageIndex = PlayerPrefsManager.GetPurchaseStage();
			if (shanghaiStatus.CurrentArea == SELECTED_AREA.MOUSE && stageData.StageNum <= purchasedStageIndex) {
				purchaseMark.SetActive(true);
				Purchased = 1;
			}
		}
	}
}
