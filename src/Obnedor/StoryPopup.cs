namespace Obnedor
{
	/// <summary>
	/// ボスステージのストーリー
	/// </summary>
	public class StoryPopup : SimplePopup
	{
		public SELECTED_AREA Area { get; set; }

		public int StageIndex { get; set; }

		public void Init()
		{
			Title = StageDataUtil.GetAreaName(Area);
		}
	}
}
