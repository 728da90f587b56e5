/*
 * Cleared-stage sphere view. UpdateView sets the rank sprite, activates one star per cleared rank,
 * shows the story button on boss stages, and writes the stage number and the purchase mark. For
 * the rank animation, InitAnim or PlayRankAnim zero the star scales and PlayRankAnim starts each
 * star's scale tween. Each FinishRankAnim call counts one finished star until OnFinishAnim fires.
 */
using UnityEngine;

namespace Obnedor
{
	//クリアステージの天体のクラス
	public class ClearStageSphere : StageSphereBase {

		[SerializeField]
		private UISprite sphereSprite;
		[SerializeField]
		private UICustomFontLabel numberLabel;
		[SerializeField]
		private GameObject storyButton;
		[SerializeField]
		private GameObject purchaseMark;
		[SerializeField]
		private GameObject[] rankStarArray;

		/// <summary>
		/// Counts FinishRankAnim calls; nothing in this class resets it, so it keeps growing across
		/// replays of the animation.
		/// </summary>
		private int finishRankAnimCnt = 0;
        
        public System.Action OnFinishAnim {
            get;
            set;
        }

		// 天体のビューを更新する
		protected override void UpdateView() {
			sphereSprite.spriteName = StageDataUtil.GetClearSphereSpriteName(StageData.ClearedRank);
			SetRankView();
			SetStoryButton();
			SetNumber();
			SetPurchaseMark();
		}

		//	星座それぞれにストーリーなどが異なるボスステージごとストーリーがある場合にストーリーボタンを表示をする
		private void SetStoryButton() {
			bool isBoss = StageDataUtil.IsBossStage(StageData.StageNum);
			storyButton.SetActive(isBoss);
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

		//---------- アニメーション関係 ----------

		public void InitAnim() {
			foreach (GameObject obj in rankStarArray) {
				obj.transform.localScale = Vector3.zero;
			}
		}

		//ランクアニメーション
		public void PlayRankAnim() {
			foreach (GameObject obj in rankStarArray) {
				var tweenScale = obj.GetComponent<TweenScale>();
				tweenScale.enabled = true;
				obj.transform.localScale = Vector3.zero;
			}
		}

		private void SetRankView() {
			for (int i = 0; i < rankStarArray.Length; i++) {
				// Example: ClearedRank 2 activates stars 0 and 1 and stops at i = 2; stars past
				// the rank are left as they were.
				if (StageData.ClearedRank <= i) break;
				rankStarArray[i].SetActive(true);
			}
		}

		// クリアステージのランク達成アニメーション終了時
		public void FinishRankAnim() {
			finishRankAnimCnt++;
			// With ClearedRank 3 the callback fires on the third call and on every later one; with
			// rank 0 it fires on the first call.
			if (StageData.ClearedRank <= finishRankAnimCnt) {
				if (OnFinishAnim != null) OnFinishAnim();
			}
		}

		// クリアステージのストーリーボタン
		private void OnClickStoryButton() {
			OpenStoryPopup();
		}
    
		private void OpenStoryPopup() {
			ShanghaiStatus shanghaiStatus = UserDataUtil.GetShanghaiStatus();
			StoryPopup storyPopup = PopupUtil.CreatePopup<StoryPopup>();
			storyPopup.Area = shanghaiStatus.CurrentArea;
			storyPopup.StageIndex = StageData.StageNum;
			storyPopup.Init();
		}
    
	}
}
