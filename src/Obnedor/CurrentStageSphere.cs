/*
 * Sphere view for the stage currently being played. UpdateView writes the stage number into the
 * label. In the MOUSE area it also shows the purchase mark and sets Purchased for stages at or
 * below the stored purchased stage. PlayArrivalEffect activates the arrival effect object.
 */
using UnityEngine;

namespace Obnedor
{
	//現在プレイしているステージをあらわす天体のクラス
	public class CurrentStageSphere : StageSphereBase {

		[SerializeField]
		private UICustomFontLabel numberLabel;
		[SerializeField]
		private GameObject arrivalEffect;
		[SerializeField]
		private GameObject purchaseMark;
		
		// 天体のビューを更新する
		protected override void UpdateView() {
			SetNumber();
			SetPurchaseMark();
		}
		
		private void SetNumber() {
			numberLabel.text = StageData.StageNum.ToString();
			numberLabel.hadChanged = true;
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

		//---------- アニメーション ----------

		public void PlayArrivalEffect () {
			arrivalEffect.SetActive(true);
		}
	}
}
