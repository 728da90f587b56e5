using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// ボスステージのストーリー。 Shows the boss's constellation (its animation, as the boss
	/// description does) and the story text of that area's boss stage.
	/// </summary>
	public class StoryPopup : SimplePopup
	{
		[SerializeField] private GameObject imageRoot;

		public SELECTED_AREA Area { get; set; }

		public int StageIndex { get; set; }

		public void Init()
		{
			Title = StageDataUtil.GetAreaName(Area);
			Body = Localization.Get(string.Format("story_{0:D2}_{1:D3}", StageDataUtil.GetConstellationIndex(Area) + 1, StageIndex));

			BossAnimationControl boss = StageDataUtil.FindBossPrefab(imageRoot, Area, StageIndex);
			boss.transform.localScale = new Vector3(0.3f, 0.3f, 1f);
			boss.DestroyScaleComponent();
			boss.GotoPlayAll();
		}
	}
}
