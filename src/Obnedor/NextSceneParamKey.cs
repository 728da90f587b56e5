namespace Obnedor
{
	/// <summary>
	/// CommonManager.nextSceneParm のキー (values handed from one scene to the next)
	/// </summary>
	public sealed class NextSceneParamKey
	{
		public const string StageLevelParam = "StageLevelParam";
		public const string UsePiece = "UsePiece";
		public const string StageData = "StageData";
		public const string Tips = "Tips";
		public const string ClearedStageData = "ClearedStageData";
		public const string RankUpStageClear = "RankUpStageClear";
		public const string NextScene = "NextScene";
	}
}
