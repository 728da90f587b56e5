using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// ゲームをあきらめるか確認するポップアップ。 Giving up (OnClickGiveUpButton) goes back to the
	/// map; from the main game the map then offers the same stage again. Closing it goes on playing.
	/// </summary>
	public class GiveUpPopup : SimplePopup
	{
		[SerializeField] private UILabel roundLabel;

		/// <summary>
		/// 現在のボス戦のラウンド
		/// </summary>
		public int CurrentBossStageCount { get; set; }

		protected override void Start()
		{
			base.Start();
			roundLabel.gameObject.SetActive(CurrentBossStageCount > 0);
			roundLabel.text = CurrentBossStageCount.ToString();
		}

		private void OnClickGiveUpButton()
		{
			Close(() => {
				CommonManager.GetInstance().IsGiveUpMainGame = ObnedorTools.FindObject<ShanghaiSceneManager>() != null;
				ObnedorTools.FindObject<SceneBase>().SceneChange("StageSelectVer2", true);
			});
		}
	}
}
