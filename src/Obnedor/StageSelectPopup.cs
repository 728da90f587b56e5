/*
 * Start fills the labels from StageDataColumn and IsPurchased, which must be set before Start
 * runs. It also releases the scene's touch blocker once the open animation ends. Starting runs a
 * chain of callbacks: a get of the stage record, then the heart payment and stamina animation for
 * unbought stages, then StartStage. StartStage fills nextSceneParm and changes scene, going
 * through the asset bundle loader when bundles still need loading. isPushButton blocks closing and
 * a second start while the chain runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// ステージ開始ポップアップ。 Shows the stage's number, difficulty and the player's stamina.
	/// The start button (OnClickLeftButton) asks the server for the stage's record, pays one stamina
	/// unless the stage is bought, and hands the stage to the game scene through nextSceneParm
	/// (StageLevelParam, UsePiece, StageData, Tips).
	/// </summary>
	public class StageSelectPopup : SimpleTwoButtonPopup
	{
		private const float CONSUME_ANIMATION_TIME = 0.5f;
		private const int TIPS_COUNT = 10;

		[SerializeField] private UILabel stageNumberLabel;
		[SerializeField] private DifficultyView difficultyView;
		[SerializeField] private StaminaCountOverView staminaCountOverView;
		[SerializeField] private GameObject purchasedMark;

		private bool isPushButton = false;

		public StageDataColumn StageDataColumn { get; set; }

		public bool IsPurchased { get; set; }

		protected override void Start()
		{
			base.Start();
			stageNumberLabel.text = StageDataColumn.StageNum.ToString();
			difficultyView.Difficulty = StageDataColumn.StageLevel;
			staminaCountOverView.StaminaCount = UserDataUtil.GetShanghaiStatus().StaminaCnt;
			purchasedMark.SetActive(IsPurchased);
			OnOpenFinish = () => { GetScene().EnableTouchBlocker(false); };
		}

		private StageSelectVer2SceneManager GetScene()
		{
			return ObnedorTools.FindObject<StageSelectVer2SceneManager>();
		}

		public override void OnClose()
		{
			if (isPushButton) { return; }
			// Releasing the blocker here too leaves the scene touchable whichever way the popup
			// closes.
			GetScene().EnableTouchBlocker(false);
			base.OnClose();
		}

		public override void OnClickLeftButton()
		{
			if (isPushButton) { return; }
			isPushButton = true;
			SendStageInfo();
		}

		private void SendStageInfo()
		{
			Indicator.Show();
			ShanghaiStatus status = UserDataUtil.GetShanghaiStatus();
			var param = new Dictionary<string, object> {
				{ "area", StageDataUtil.GetConstellationIndex(status.CurrentArea) + 1 },
				{ "stage", StageDataColumn.StageNum }
			};
			CommunicationUtil.StageInfo((MFRequestData result) => {
				// The indicator stops before the reply is checked; a retry from the error popup
				// calls SendStageInfo again, which shows it anew.
				Indicator.Stop();
				StageInfo info;
				try {
					info = new StageInfo(result);
				} catch (ArgumentException) {
					PopupUtil.CommunicationError(result, true, SendStageInfo);
					return;
				}
				// A bought stage starts without paying stamina. The request names a single stage,
				// and only the first record of the reply is used.
				if (IsPurchased) {
					StartStage(info.StageDataList[0]);
				} else {
					SendHeartPayment(info.StageDataList[0]);
				}
			}, "get", CommunicationUtil.CreateParam(param));
		}

		private void SendHeartPayment(StageInfo.StageData record)
		{
			var param = new Dictionary<string, object> {
				{ "heart_payment", 1 }
			};
			// The first callback plays the stamina animation and then starts the stage. The second
			// only clears isPushButton, allowing close and start again.
			SendStatusChange(param, () => StartCoroutine(ConsumeStamina(record)), () => { isPushButton = false; });
		}

		private IEnumerator ConsumeStamina(StageInfo.StageData record)
		{
			staminaCountOverView.PlayAnimation();
			yield return new WaitForSeconds(CONSUME_ANIMATION_TIME);
			// The stamina count is reread from the status after the animation's wait, and the
			// scene's status view is refreshed before the scene change.
			staminaCountOverView.StaminaCount = UserDataUtil.GetShanghaiStatus().StaminaCnt;
			GetScene().UpdateStatusView();
			StartStage(record);
		}

		private void StartStage(StageInfo.StageData record)
		{
			CommonManager commonManager = CommonManager.GetInstance();
			commonManager.nextSceneParm[NextSceneParamKey.StageLevelParam] = StageDataColumn;
			commonManager.nextSceneParm[NextSceneParamKey.UsePiece] = UserDataUtil.GetShanghaiStatus().UsePiece;
			commonManager.nextSceneParm[NextSceneParamKey.StageData] = record;
			// Random.Range with ints excludes its upper bound, so Range(1, 11) gives 1 to 10.
			// Format D2 then turns 7 into tips_07, and the picked key is looked up in
			// Localization.
			commonManager.nextSceneParm[NextSceneParamKey.Tips] = Localization.Get(string.Format("tips_{0:D2}", UnityEngine.Random.Range(1, TIPS_COUNT + 1)));

			StageSelectVer2SceneManager scene = GetScene();
			// When bundles still need loading, the target scene goes into nextSceneParm and the
			// LoadAssetBundle scene runs first.
			if (AssetBundleManager.Instance.IsNeedLoad()) {
				commonManager.nextSceneParm[NextSceneParamKey.NextScene] = "Shanghai";
				scene.SceneChange("LoadAssetBundle", true);
			} else {
				scene.SceneChange("Shanghai", true);
			}
		}
	}
}
