/*
 * Boss-stage sphere view, redrawn through the base class's UpdateView. It turns the collider off
 * unless the stage is current, cleared or locked, and shows the purchase mark in the MOUSE area.
 * The arrival effect plays on request.
 */
using UnityEngine;

namespace Obnedor
{
	//一定数ステージ間隔にあるボスステージの天体のクラス
	public class BossStageSphere : StageSphereBase {

		[SerializeField]
		private Collider sphereCollider;
		[SerializeField]
		private GameObject arrivalEffect;
		[SerializeField]
		private GameObject purchaseMark;
	
		// 天体のビューを更新する
		protected override void UpdateView() {
			SetCollider();
			SetPurchaseMark();
		}

		private void SetCollider() {
			bool isAvailable = stageData.isCurrent || stageData.isCleared || stageData.isLock;  
			if (!isAvailable) {
				// Nothing here turns the collider back on.
				sphereCollider.enabled = false;
			}
		}

		//mousenoステージ購入ステージまでの課金ステージマーク
		private void SetPurchaseMark() {
			ShanghaiStatus shanghaiStatus = UserDataUtil.GetShanghaiStatus();
			int purchasedStageIndex = PlayerPrefsManager.GetPurchaseStage();
			// The comparison is inclusive: with purchased stage 12, every stage numbered 12 or
			// lower gets the mark.
			if (shanghaiStatus.CurrentArea == SELECTED_AREA.MOUSE && stageData.StageNum <= purchasedStageIndex) {
				purchaseMark.SetActive(true);
				Purchased = 1;
			}
		}

		//---------- アニメーション関係 ----------
		//ステージ達成アニメーションを再生する
		public void PlayArrivalEffect() {
			arrivalEffect.SetActive(true);
		}
	}
}
