namespace Obnedor
{
	/// <summary>
	/// 通常ステージのクリアポップアップ
	/// </summary>
	public class NormalStageClearPopup : StageClearPopup
	{
	}
}
