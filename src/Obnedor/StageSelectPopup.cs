using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// ステージ開始ポップアップ
	/// </summary>
	public class StageSelectPopup : SimplePopup
	{
		public StageDataColumn StageDataColumn { get; set; }

		public bool IsPurchased { get; set; }
	}
}
