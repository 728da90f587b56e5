/*
 * A boss-stage version of the stage clear popup that shows a story button once the count-up effect
 * ends. Tapping the button opens a StoryPopup for the current area and the running Shanghai
 * scene's stage number.
 */
using UnityEngine;

namespace Obnedor
{
	/// <summary>
    /// ステージクリアポップアップのボスステージ用
    /// </summary>
	public class BossStageClearPopup : StageClearPopup
	{
		/// <summary>
		/// ストーリーボタンのゲームオブジェクト
		/// </summary>
		[SerializeField] private GameObject storyButton;

		/// <summary>
		/// エフェクトアニメーション完了
		/// </summary>
		protected override void FinishCountUpAnimation()
		{
			base.FinishCountUpAnimation();

			storyButton.SetActive(true); //ストーリーボタンを表示
		}

		/// <summary>
		/// ストーリーボタンタップ
		/// </summary>
		private void OnClickStoryButton()
		{
			ShanghaiSceneManager shanghaiScene = ObnedorTools.FindObject<ShanghaiSceneManager>();
			ShanghaiStatus status = UserDataUtil.GetShanghaiStatus();

			// Area and StageIndex are assigned before Init is called on the new popup.
			StoryPopup popup = PopupUtil.CreatePopup<StoryPopup>();
			popup.Area = status.CurrentArea;
			popup.StageIndex = shanghaiScene.CurrentStageNum;
			popup.Init();
		}
	}
}
