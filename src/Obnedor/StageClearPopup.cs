/*
 * GameScore fills the labels and rank sprite, then starts the server sends and a one-second wait
 * together, and closing is ignored until the wait ends. The two sends run in order: SendStatus
 * starts only inside the reply handler of the accepted stage record. A failure in either shows a
 * communication error whose retry repeats only that send. Closing then chains through
 * ClearResultPopup's close to the stage select.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// ステージクリアポップアップ。 GameScore shows the score and rank and sends the clear to the
	/// server (the stage's record, then the new experience and crystal-piece totals); once the count
	/// is shown, closing opens the clear result and then goes back to the map, telling it of a
	/// cleared rank-up stage and a cleared black hole.
	/// </summary>
	public class StageClearPopup : SimplePopup
	{
		/// <summary>
		/// Nothing counts on screen here: CountUp only waits this many seconds before
		/// FinishCountUpAnimation.
		/// </summary>
		private const float COUNT_UP_TIME = 1.0f;

		[SerializeField] private UILabel scoreLabel;
		[SerializeField] private UILabel bestScoreLabel;
		[SerializeField] private UISprite rankSprite;
		[SerializeField] private GameObject newRecord;

		private ClearResultData clearResult;
		private StageDataColumn stageData;
		private bool isFinishCountUp = false;

		public void GameScore(ClearResultData result, StageDataColumn stage)
		{
			clearResult = result;
			stageData = stage;
			scoreLabel.text = result.CurrentScore.ToString();
			bestScoreLabel.text = result.CurrentBestScore.ToString();
			// The rank's integer value picks the sprite, so a rank whose value is 2 uses the
			// sprite named rank_2.
			rankSprite.spriteName = string.Format("rank_{0}", (int)result.AfterRank);
			newRecord.SetActive(result.IsNewRecord);
			SendStageClear();
			StartCoroutine(CountUp());
		}

		private IEnumerator CountUp()
		{
			yield return new WaitForSeconds(COUNT_UP_TIME);
			FinishCountUpAnimation();
		}

		/// <summary>
		/// カウントアップ演出完了
		/// </summary>
		protected virtual void FinishCountUpAnimation()
		{
			// isFinishCountUp is private, so an override must call this base method or OnClose
			// never proceeds.
			isFinishCountUp = true;
		}

		public override void OnClose()
		{
			// Close taps before the wait ends are dropped, not queued.
			if (!isFinishCountUp) { return; }
			Close(() => {
				ClearResultPopup popup = PopupUtil.CreatePopup<ClearResultPopup>();
				popup.ClearResult = clearResult;
				popup.OnCloseFinish = () => {
					CommonManager commonManager = CommonManager.GetInstance();
					if (stageData.isRankUp) {
						commonManager.nextSceneParm[NextSceneParamKey.RankUpStageClear] = true;
					}
					// Only a black-hole play, which BlackholeSelectWindow starts with state 2, is
					// marked 3; ordinary stages leave the state alone.
					if (commonManager.bhManager.BlackHole == 2) {
						commonManager.bhManager.BlackHole = 3;
					}
					ObnedorTools.FindObject<ShanghaiSceneManager>().GotoStageSelect();
				};
			});
		}

		private void SendStageClear()
		{
			Indicator.Show();
			ShanghaiStatus status = UserDataUtil.GetShanghaiStatus();
			// area is sent one-based, as the current area's constellation index plus one.
			var param = new Dictionary<string, object> {
				{ "area", StageDataUtil.GetConstellationIndex(status.CurrentArea) + 1 },
				{ "stage", stageData.StageNum },
				{ "score", clearResult.CurrentScore },
				{ "freeplay", stageData.freePlay }
			};
			CommunicationUtil.StageInfo((MFRequestData result) => {
				try {
					// The StageInfo is not kept; an ArgumentException from its constructor is
					// taken as a failed reply.
					new StageInfo(result);
					SendStatus();
				} catch (ArgumentException) {
					Indicator.Stop();
					// The indicator is stopped before the error popup; a retry calls
					// SendStageClear again, which shows it anew.
					PopupUtil.CommunicationError(result, true, SendStageClear);
				}
			}, "set", CommunicationUtil.CreateParam(param));
		}

		private void SendStatus()
		{
			// The totals are read when this send starts, which is after the stage record was
			// accepted. MainStatus from the reply then replaces the local status.
			ShanghaiStatus status = UserDataUtil.GetShanghaiStatus();
			var param = new Dictionary<string, object> {
				{ "ex_point", status.LevelPoint },
				{ "piece_crystal", status.CrystalPieceCnt }
			};
			CommunicationUtil.MainStatus((MFRequestData result) => {
				try {
					status.SetMainStatus(new MainStatus(result));
				} catch (ArgumentException) {
					PopupUtil.CommunicationError(result, true, SendStatus);
				}
				// Reached after success and after a failure alike, so the indicator closes either
				// way.
				Indicator.Stop();
			}, CommunicationUtil.CreateParam(param));
		}
	}
}
