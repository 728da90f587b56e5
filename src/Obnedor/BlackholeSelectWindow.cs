using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// ブラックホールのステージ選択ウィンドウ
	/// </summary>
	[RequireComponent(typeof(UIWindow))]
	public class BlackholeSelectWindow : MonoBehaviour
	{
		private const string PREFAB_PATH = "Prefabs/UI/BlackholeSelectWindow";

		public StageDataColumn StageData { get; private set; }

		public static BlackholeSelectWindow Create(StageDataColumn stage)
		{
			GameObject parent = CommonManager.GetInstance().popupRoot.gameObject;
			BlackholeSelectWindow window = ObnedorTools.CreateFromResourcePrefabInParent<BlackholeSelectWindow>(PREFAB_PATH, parent);
			window.StageData = stage;
			return window;
		}
	}
}
