/*
 * Create instantiates the window under the common popup root and hands it the stage. Starting sets
 * the BlackHole state to 2 and stores the stage and the player's piece setting in nextSceneParm.
 * It then changes to the Shanghai scene only after the window's close animation finishes.
 */
using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// ブラックホールのステージ選択ウィンドウ。 Shows the day's black-hole stage; the start button
	/// (OnClickStartButton) plays it (BlackHole state 2) in the game scene, the close button closes.
	/// </summary>
	[RequireComponent(typeof(UIWindow))]
	public class BlackholeSelectWindow : MonoBehaviour
	{
		private const string PREFAB_PATH = "Prefabs/UI/BlackholeSelectWindow";

		[SerializeField] private DifficultyView difficultyView;

		private bool isPushButton = false;

		public StageDataColumn StageData { get; private set; }

		/// <summary>
		/// StageData is assigned right after instantiation, before Unity calls Start, which reads
		/// it. A window made without Create would reach Start with a null StageData.
		/// </summary>
		public static BlackholeSelectWindow Create(StageDataColumn stage)
		{
			GameObject parent = CommonManager.GetInstance().popupRoot.gameObject;
			BlackholeSelectWindow window = ObnedorTools.CreateFromResourcePrefabInParent<BlackholeSelectWindow>(PREFAB_PATH, parent);
			window.StageData = stage;
			return window;
		}

		void Start()
		{
			difficultyView.Difficulty = StageData.StageLevel;
		}

		private void OnClickStartButton()
		{
			// A second tap during the close animation returns here, so only one scene-change
			// handler is added to onCloseFinish.
			if (isPushButton) { return; }
			isPushButton = true;
			CommonManager commonManager = CommonManager.GetInstance();
			commonManager.bhManager.BlackHole = 2;
			commonManager.nextSceneParm[NextSceneParamKey.StageLevelParam] = StageData;
			commonManager.nextSceneParm[NextSceneParamKey.UsePiece] = UserDataUtil.GetShanghaiStatus().UsePiece;
			GetComponent<UIWindow>().onCloseFinish += (window) => {
				ObnedorTools.FindObject<SceneBase>().SceneChange("Shanghai", true);
			};
			GetComponent<UIWindow>().Close();
		}

		private void OnClickCloseButton()
		{
			GetComponent<UIWindow>().Close();
		}
	}
}
