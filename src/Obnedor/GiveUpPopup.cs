namespace Obnedor
{
	/// <summary>
	/// ゲームをあきらめるか確認するポップアップ
	/// </summary>
	public class GiveUpPopup : SimplePopup
	{
		/// <summary>
		/// 現在のボス戦のラウンド
		/// </summary>
		public int CurrentBossStageCount { get; set; }
	}
}
