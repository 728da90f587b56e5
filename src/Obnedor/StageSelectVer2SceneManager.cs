/*
 * Builds the stage-select map for the player's current area and runs the daily black-hole event.
 * Start is a coroutine that loads the area background and a template of position markers, creates
 * one sphere per stage at the template's numbered markers, and links each sphere to the previous
 * one with a line. It then dims constellations beyond the current one and decides whether to play
 * the clear direction, whose From, To and Line are captured during that loop. After that it shows
 * any pending popups and tutorials. Update calls Init on its first frame, which fades in and
 * centres the camera, and then moves the background in parallax with the camera.
 */
using System.Collections; 
using System.Collections.Generic;
using UnityEngine;
using Obnedor;
namespace Obnedor{
public class StageSelectVer2SceneManager : SceneBase 
{
	/// <summary>
	/// Alpha given to constellation sprites and spheres that lie beyond the constellation currently
	/// in play.
	/// </summary>
	private const float DISABLE_OBJECT_ALPHA = 0.3f;

	/// <summary>
	/// Maps each area to the prefab under Prefabs/UI/StageSelect that holds the sphere position
	/// markers; indexing an area missing here throws KeyNotFoundException.
	/// </summary>
	private readonly Dictionary<SELECTED_AREA, string> StageDataPostion = new Dictionary<SELECTED_AREA, string>()
	{
		{SELECTED_AREA.MOUSE, "stage_position_area01"},
		{SELECTED_AREA.COW, "stage_position_area02"},
		{SELECTED_AREA.TIGER, "stage_position_area03"},
		{SELECTED_AREA.RABBIT, "stage_position_area04"},
		{SELECTED_AREA.DRAGON, "stage_position_area05"},
		{SELECTED_AREA.SNAKE, "stage_position_area06"},
		{SELECTED_AREA.HORSE, "stage_position_area07"},
		{SELECTED_AREA.SHEEP, "stage_position_area08"},
		{SELECTED_AREA.MONKEY, "stage_position_area09"},
		{SELECTED_AREA.CHICKEN, "stage_position_area10"},
		{SELECTED_AREA.DOG, "stage_position_area11"},
		{SELECTED_AREA.WILDBOAR, "stage_position_area12"}
	};
	
	/// <summary>
	/// Candidates for the black-hole stage. Start picks one at random and compares it with the
	/// zero-based loop counter stage_num, not with StageNum, so a value selects the stage at that
	/// list position. A value at or past the list length matches nothing, and then no black-hole
	/// stage data is set.
	/// </summary>
	readonly int[] StageBH = {
		4,8,9,
		13,14,17,18,19,
		22,23,24,28,
		29,32,33,34,37,38,39,
		41,42,43,44,47,48,49,
		52,53,54,56,57,58,59,60,61,62,63,64,
		67,68,69,
		72,73,74,76,77,78,79,80,81,82,83,84,
		87,88,89,
		92,93,94,96,97,98,99,
		101,102,103,104
	};
	
	[SerializeField]
	private GameObject dragStageRoot;
	[SerializeField]
	private GameObject targetPanel;
	[SerializeField]
	private GameObject[] constellationRoots;
	[SerializeField]
	private StageSelectPinchInOut viewportCamera;
	[SerializeField]
	private GameObject BgPanel;
	[SerializeField]
	private GameObject bhPanel;
	[SerializeField]
	private GameObject bhAnimation;
	[SerializeField]
	private StageSelectStatusView statusView;
	[SerializeField]
	private GameObject StarChartBG;
	[SerializeField]
	private GameObject StageDataPostionObj;
	[SerializeField]
	private GameObject loadingDisplay;
	[SerializeField]
	private GameObject areaArrow;
	[SerializeField]
	private GameObject touchBlocker;
	[SerializeField]
	private GameObject goTouchHere;
	/// <summary>
	/// Lines between consecutive spheres; UpdateSphereView lights each one when the stage of its
	/// From sphere is cleared.
	/// </summary>
	private List<StageLine> linkSpriteList = new List<StageLine>();
	/// <summary>
	/// Keyed by StageNum; Add throws if two stages share a StageNum.
	/// </summary>
	private Dictionary<int, StageSphereBase> stageSphereList = new Dictionary<int,StageSphereBase>();

	/// <summary>
	/// Sphere the camera centres on in Init: the stage just cleared when returning from a clear,
	/// otherwise the current stage. If neither matches it stays null and the camera is not moved.
	/// </summary>
	private GameObject currentStageSphere;
	private GameObject currentStageRoot;
	/// <summary>
	/// Last camera local position seen by Update, so the background is moved only when the camera
	/// has moved.
	/// </summary>
	private Vector3 OldCameraPos = Vector3.zero;
	private DataManager dataManager;
	private ConstellationBg constellationBg;
	private ClearStageSphereDirection sphereDirection;

	/// <summary>
	/// Set when the black-hole event is first seen (saveDate was 0). The next OnClickBlackHole then
	/// shows the how-to window once instead of the selection window.
	/// </summary>
	private bool bhInfoFlage = false;

	public StageSelectStatusView StatusView { get { return statusView; } }
	/// <summary>
	/// Update runs Init once; by then Start has run up to its first yield, so the spheres and
	/// currentStageSphere already exist.
	/// </summary>
	private bool isFinishInit;

	private IEnumerator Start ()
	{
		dataManager = commonManager.GetOptionManager<DataManager> ();
		ShanghaiStatus ss = UserDataUtil.GetShanghaiStatus ();
		BlackHoleManager bhManager = commonManager.bhManager;

		// The date as an eight-digit yyyyMMdd integer, so a later day always compares greater; it
		// also seeds Random before the black-hole stage is drawn.
		int date = int.Parse (System.DateTime.Now.ToString ("yyyyMMdd"));
		Random.seed = date;

		StageDataColumn cleared = null;
		// ステージクリア後再表示
		if (commonManager.nextSceneParm.ContainsKey (NextSceneParamKey.ClearedStageData)) {
			cleared = commonManager.nextSceneParm [NextSceneParamKey.ClearedStageData] as StageDataColumn;
			// Removing the key makes the cleared-stage focus apply to this visit only.
			commonManager.nextSceneParm.Remove (NextSceneParamKey.ClearedStageData);
		}

		PlayBGM ();

		dataManager.SetStage (ss.CurrentArea);
		dataManager.ContinueJson = null;
		UpdateStatusView();
		constellationBg = ObnedorTools.CreateFromResourcePrefabInParent("Prefabs/UI/StageSelect/bg/" + ss.CurrentArea + "_BG", StarChartBG).GetComponent<ConstellationBg>();
		var areaIndex = StageDataUtil.GetConstellationIndex(ss.CurrentArea);
		// The MOUSE area keeps the prefab's textures; other areas get the one-based constellation
		// index.
		if(ss.CurrentArea != SELECTED_AREA.MOUSE) {
			constellationBg.SetTextures(areaIndex + 1);
		}
		var go = ObnedorTools.CreateFromResourcePrefabInParent(
			"Prefabs/UI/StageSelect/" + StageDataPostion[ss.CurrentArea], StageDataPostionObj);
		var dic = go.GetComponent<SwfEmptyObjectChildrenDictionay>();
		// The event is live when the limit flag is 1, or when it is 0 and Limited_Date is unset or
		// still in the future. On the first visit of a later day it resets to BlackHole 1 with
		// Counter 3 and shows the panel.
		if ((bhManager.Limited_Flag == 0 && bhManager.Limited_Date > date) || 
		    bhManager.Limited_Flag == 0 && bhManager.Limited_Date == 0 || 
		    bhManager.Limited_Flag == 1) {
			if(bhManager.saveDate < date) {
				if(bhManager.saveDate == 0) {
					bhInfoFlage = true;
				}
				bhManager.saveDate = date;
				bhManager.Counter = 3;
				bhManager.BlackHole = 1;
				bhPanel.SetActive (true);
			}
		} else {
			bhPanel.SetActive (false);
		}
		// States 2 and 4 fall back to 1, state 0 hides the panel, and state 3 is left for the
		// clear window after the loop.
		if (bhManager.BlackHole == 2 || bhManager.BlackHole == 4) {
			bhManager.BlackHole = 1;
		} else if (bhManager.BlackHole == 0) {
			bhPanel.SetActive (false);
		}

		// date now holds the drawn candidate position, not the day.
		date = StageBH[Random.Range(0, StageBH.Length)];
		var stage_num = 0;
		var cleared_count = 0;
		GameObject prevGo = null;
		sphereDirection = targetPanel.GetComponent<ClearStageSphereDirection>();
		// A CurrentStage of -1 counts as the whole area cleared, which turns the clear direction
		// off.
		var isAreaClear = (dataManager.CurrentStage == -1);
		var isSphereDirection = commonManager.IsCurrentStageCleared && !isAreaClear;
		foreach (var sdc in dataManager.StageData.StageList) {
			StageSphereBase uss;
			// A live event (BlackHole 1, 2 or 4) clones the stage at the drawn position into the
			// black-hole data. For a count of 144 from getHaiNumFromDatFile, a level of 4 gives a
			// stacking count of 11.
			if(bhManager.BlackHole > 0 && bhManager.BlackHole != 3 && date == stage_num){
				bhManager.BlackHoleStageData = sdc.Clone() as StageDataColumn;
				bhManager.BlackHoleStageData.isRankUp = false;
				int num = ShanghaiLib.ShanghaiManager.getHaiNumFromDatFile(bhManager.BlackHoleStageData.DatFile.bytes);

				// The int overload excludes its upper bound, so the level is 4 or 5.
				int rnd = Random.Range(4, 6);
				bhManager.BlackHoleStageData.StageLevel = rnd;
				bhManager.BlackHoleStageData.Set24Rate = 1f;
				if (num == 144) {
					bhManager.BlackHoleStageData.StackingCount = rnd + 7;
				} else if (num == 108) {
					bhManager.BlackHoleStageData.StackingCount = rnd + 4;
				} else {
					bhManager.BlackHoleStageData.StackingCount = rnd + 2;
				}
				bhManager.Counter = -1;
			}
			var index = StageDataUtil.CalcConstellationIndex(dataManager.CurrentArea, sdc.StageNum);
			uss = StageDataUtil.CreateStageSphere(sdc, constellationRoots[index]);
			stageSphereList.Add(sdc.StageNum, uss);
			uss.StageData = sdc;
			if (cleared == null) {
				if (dataManager.CurrentStage == sdc.StageNum) {
					currentStageSphere = uss.gameObject;
				}
			} else {
				if (cleared.StageNum == sdc.StageNum) {
					currentStageSphere = uss.gameObject;
				}
			}

			// ols stays null for the first stage, which has no previous sphere to link from.
			StageLine ols = null;
			if (prevGo != null) {
				ols = ObnedorTools.CreateFromResourcePrefabInParent<StageLine>("Prefabs/UI/StageSelect/StageLine"	, constellationRoots[index]);
				ols.From = prevGo.transform;
				ols.To = uss.gameObject.transform;
				linkSpriteList.Add(ols);
			}
			if (isSphereDirection) {
				if (dataManager.CurrentStage - 1 == sdc.StageNum) {
					// The `as` cast yields null when the previous sphere is not a
					// ClearStageSphere.
					sphereDirection.From = uss as ClearStageSphere;
				}
				if (dataManager.CurrentStage == sdc.StageNum) {
					sphereDirection.To = uss;
					sphereDirection.Line = ols;
				}
			}

			// The counter is incremented before the lookup, so the first stage uses marker
			// stage_select_number_0001, because {0:D4} pads to four digits.
			stage_num++;
			uss.transform.position = dic.Get(string.Format("stage_select_number_{0:D4}", stage_num)).transform.position;
			
			prevGo = uss.gameObject;
			if (sdc.isCleared) {
				cleared_count++;
			}
		}
		// Must follow the loop, because it indexes stageSphereList for every stage.
		UpdateSphereView();
		dataManager.WriteSaveData();
		InitSphereDirection(cleared_count, isSphereDirection);
		// The template only supplies positions; it is destroyed once every sphere has copied its
		// marker's position.
		Destroy(dic.gameObject);

		// 全クリ?
		if (commonManager.nextSceneParm.ContainsKey(NextSceneParamKey.RankUpStageClear)) {
			var clear_stage_count = 0;
			foreach (var s in dataManager.StageData.StageList) {
				if (s.isCleared) {
					clear_stage_count++;
				}
			}
			// The all-clear window only shows when every stage but the hidden extra one is
			// cleared; the coroutine waits here until it is closed.
			if (clear_stage_count >= dataManager.StageData.StageList.Count - 1) {
				// 全クリ演出
				var isFinished = false;
				var allclear = ObnedorTools.CreateFromResourcePrefabInParent<UIWindow>("Prefabs/UI/AllClear", commonManager.popupRoot.gameObject);
				allclear.onCloseFinish += (obj) => { isFinished = true; };
				while (!isFinished) {
					yield return null;
				}
			}
			// The key is removed whether or not the all-clear window was shown.
			commonManager.nextSceneParm.Remove(NextSceneParamKey.RankUpStageClear);
		}

		// State 3 shows the black-hole clear window once and ends the event for the day.
		if(bhManager.BlackHole == 3){
			ObnedorTools.CreateFromResourcePrefabInParent<DeadlockPopup>("Prefabs/UI/StageBHClearWindow", commonManager.popupRoot.gameObject);
			bhManager.BlackHole = 0;
			bhPanel.SetActive (false);
		}
		if (commonManager.IsGiveUpMainGame){
			// Reopens selection of the stage the player gave up on, and skips the login bonus
			// check.
			GiveUpMainGameToRetry();
			commonManager.IsGiveUpMainGame = false;
		} else {
			//本日初のプレイならログインボーナスをもらう
			LoginBonusManager loginBonusMng = new LoginBonusManager();
			loginBonusMng.Check();
		}

		SettingTouchEffect();

		InitTutorial();
		if (ss.AreaClearFlg) {
			areaArrow.SetActive (true);
		}
		if (ss.AllAreaClearFlg) {
			OpenAllAreaClearPopup();
			ss.AllAreaClearFlg = false;
		}
		
		// Reset last; UpdateSphereView and the clear direction setup have already read it.
		commonManager.IsCurrentStageCleared = false;
	}

	private void OpenAllAreaClearPopup()
	{
		var popup = PopupUtil.CreatePopup<SimplePopup>();
		popup.Title = Localization.Get("popup_all_area_clear_title");
		popup.Body = Localization.Get("popup_all_area_clear_body");
		popup.SpacingY = 18;
	}

	/// <summary>
	/// Uses cleared count + 1 as the stage now in play. A boss stage at the cleared count opens a
	/// new constellation, except at index 5. OnFinish is assigned even when the direction does not
	/// play.
	/// </summary>
	private void InitSphereDirection(int clearStageCnt, bool isSphereDirection)
	{
		var currentConstellationIndex = StageDataUtil.GetConstellationIndex(clearStageCnt + 1);
		var isClearBoss = StageDataUtil.IsBossStage(clearStageCnt) && 
			currentConstellationIndex != 5;
		ChangeConstellationColor(currentConstellationIndex);

		if (isSphereDirection) {
			sphereDirection.Init();
			sphereDirection.Play();
			touchBlocker.SetActive(true);

			if (isClearBoss) {
				InitNextConstellationSphereDirection(currentConstellationIndex);
			}
		}

		sphereDirection.OnFinish = () => FinishSphereDirection(currentConstellationIndex, isClearBoss);
	}

	/// <summary>
	/// Dims the new constellation and its target sphere; FinishSphereDirection later fades the
	/// constellation in through TweenAlpha.
	/// </summary>
	private void InitNextConstellationSphereDirection(int currentConstellationIndex)
	{
		sphereDirection.SetBeforeToSphereAlpha(DISABLE_OBJECT_ALPHA);
		constellationBg.InitAnimation(currentConstellationIndex);
		var uiSprite =  constellationRoots[currentConstellationIndex].GetComponent<UISprite>();
		uiSprite.alpha = DISABLE_OBJECT_ALPHA;
	}

	/// <summary>
	/// Ends the clear direction by releasing touch and showing the touch-here marker. It also turns
	/// off the colliders of an unfinished cleared tutorial.
	/// </summary>
	private void FinishSphereDirection(int currentConstellationIndex, bool isClearBoss)
	{
		touchBlocker.SetActive(false);
		goTouchHere.SetActive(true);

		var isFinishedTutorial = PlayerPrefsManager.IsFinishTutorial(PlayerPrefsManager.TutorialType.Cleared);
		if (!isFinishedTutorial) {
			var tutorial = GetComponent<TutorialCleared>();
			tutorial.DisableCollider();
		}

		if (isClearBoss) {
			constellationBg.PlayAnimation(currentConstellationIndex);
			var tweenAlpha = constellationRoots[currentConstellationIndex].GetComponent<TweenAlpha>();
			tweenAlpha.enabled = true;
		}
	}

	/// <summary>
	/// Indices up to and including constellationIndex keep their alpha. For example, index 1 with
	/// four roots dims roots 2 and 3.
	/// </summary>
	private void ChangeConstellationColor(int constellationIndex)
	{
		for (int i = 0; i < constellationRoots.Length; i++) {
			if (constellationIndex >= i) {
				continue;
			}
			var uiSprite =  constellationRoots[i].GetComponent<UISprite>();
			uiSprite.alpha = DISABLE_OBJECT_ALPHA;
		}

		constellationBg.SetInvisibleBorder(constellationIndex);
	}
	
	private void Update ()
	{
		if (!isFinishInit) {
			Init();
			isFinishInit = true;
		}
		// Parallax: camera (100, 20) puts the background at (-0.1, -1, 8.6), with z always 8.6.
		if (OldCameraPos != viewportCamera.transform.localPosition) {
			Vector3 currentCameraPosition =  viewportCamera.transform.localPosition;
			BgPanel.transform.localPosition = new Vector3(
				currentCameraPosition.x * -0.001f,
				currentCameraPosition.y * -0.05f, 8.6f);
			OldCameraPos = viewportCamera.transform.localPosition;
		}
	}

	private void Init()
	{
		StartCoroutine (FadeIn ());
		StageSelectPinchInOut pinchInOut = viewportCamera.GetComponent<StageSelectPinchInOut> ();
		pinchInOut.SetScale (1.3f);
		if (currentStageSphere != null) {
			viewportCamera.FitAndOffset (currentStageSphere.transform.localPosition);
		}
	}

	/// <summary>
	/// Toggles loadingDisplay; the touchBlocker field is driven only by the clear direction.
	/// </summary>
	public void EnableTouchBlocker(bool isEnabled){
		loadingDisplay.SetActive(isEnabled);
	}
	
	/// <summary>
	/// Enables only the first unfinished tutorial, in the order PlayStage, Cleared, Finish.
	/// </summary>
	private void InitTutorial()
	{
		var isFinishedTutorialPlayStage = PlayerPrefsManager.IsFinishTutorial(PlayerPrefsManager.TutorialType.PlayStage);
		var isFinishedTutorialCleared = PlayerPrefsManager.IsFinishTutorial(PlayerPrefsManager.TutorialType.Cleared);
		var isFinishedTutorialFinish = PlayerPrefsManager.IsFinishTutorial (PlayerPrefsManager.TutorialType.Finish);

		if (!isFinishedTutorialPlayStage) {
			var tutorial = GetComponent<TutorialStageSelect>();
			tutorial.enabled = true;
			return;
		}

		if (!isFinishedTutorialCleared) {
			var tutorial = GetComponent<TutorialCleared>();
			tutorial.enabled = true;
			return;
		}
		
		if (!isFinishedTutorialFinish) {
			var tutorial = GetComponent<TutorialFinish>();
			tutorial.enabled = true;
			return;
		}
	}
	private void PlayBGM()
	{
		BGMManager bgmManager = base.commonManager.GetOptionManager<BGMManager>();
		bgmManager.StartBGM (BGMManager.BGMType.StageSelect, true, true);
	}
	
	public void UpdateStatusView()
	{
		statusView.UpdateView();
	}
	
	private void SettingTouchEffect ()
	{
		TouchEffectManager touchEffect = commonManager.TouchEffectManager;
		touchEffect.IsManual = false;
	}

	/// <summary>
	/// 戦うやめるを押しました
	/// </summary>
	private void GiveUpMainGameToRetry()
	{
		var clearedObj = stageSphereList [commonManager.SelectStageData.StageNum];
		clearedObj.OnSelectStage();
	}
	public void finishAni(){
		bhAnimation.SetActive (false);
	}

	/// <summary>
	/// Reassigns stage data after UpdateCurrentStage and places the touch-here marker on the
	/// current stage. Stages 1 and 2 hide its Arrow child and other stages hide its Touch child.
	/// After a clear, the marker waits for FinishSphereDirection.
	/// </summary>
	private void UpdateSphereView()
	{
		dataManager.UpdateCurrentStage();
		var isCleared = commonManager.IsCurrentStageCleared;
		
		foreach (var sdc in dataManager.StageData.StageList) {
			stageSphereList[sdc.StageNum].StageData = sdc;
			if (sdc.isCurrent) {
				goTouchHere.transform.localPosition = stageSphereList[sdc.StageNum].transform.localPosition;
				if(!isCleared) {
					goTouchHere.SetActive(true);
				}
				switch(sdc.StageNum){
				case 1:
				case 2:
					UISprite aro = goTouchHere.transform.FindChild("Arrow").GetComponent<UISprite>();
					aro.gameObject.SetActive(false);
					break;
				default:
					UISprite to = goTouchHere.transform.FindChild("Touch").GetComponent<UISprite>();
					to.gameObject.SetActive(false);
					break;
				}
			}
		}
		
		foreach (var line in linkSpriteList) {
			var from = line.From.GetComponent<StageSphereBase>();
			// Lines whose From has no StageSphereBase are left unchanged.
			if (from == null) {
				continue;
			}
			
			if (from.StageData.isCleared) {
				line.EnableLight();
			}
			else {
				line.DisableLight();
			}
		}
	}

	private void OnClickExitButton()
	{
		SendMainStatus();
	}

	private void OnApplicationPause(bool pause)
	{
		if (pause) {
			// Saves when the app is paused.
			dataManager.WriteSaveData();
		}
	}
	/// <summary>
	/// The first tap after the event starts shows the how-to window; later taps open selection for
	/// the black-hole stage.
	/// </summary>
	public void OnClickBlackHole(){
		if (bhInfoFlage) {
			bhInfoFlage = false;
			CommonManager commonManager = CommonManager.GetInstance ();
			ObnedorTools.CreateFromResourcePrefabInParent<StageBHMenuWindow>("Prefabs/UI/StageBHHowtoWindow", commonManager.popupRoot.gameObject);
		} else {
			BlackholeSelectWindow.Create (this.commonManager.bhManager.BlackHoleStageData);
		}
	}
	/// <summary>
	/// Shows the indicator with a 120-second value and requests the main status. On success it
	/// stores the status and returns to Title. An ArgumentException shows an error popup whose
	/// retry calls this method again, and Indicator.Stop runs in both cases.
	/// </summary>
	private void SendMainStatus()
	{
		Indicator.Show(null, null, 120f);
		CommunicationUtil.MainStatus (
			(result) => {
				try { 
					var request = new MainStatus(result);
					var ss = UserDataUtil.GetShanghaiStatus();
					ss.SetMainStatus(request);
					SceneChange("Title", true);
				}
				catch (System.ArgumentException) {
					PopupUtil.CommunicationError(result, true, () => {
						SendMainStatus();
					});
				}
				Indicator.Stop();
			},
			null
		);
	}
}
}
