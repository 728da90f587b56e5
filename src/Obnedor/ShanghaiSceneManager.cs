/*
 * Runs one Shanghai tile-matching round in a Unity scene. Start either restores a suspended round
 * or reads the requested stage, loads a flat or additive 3D background, and builds the board
 * through ShanghaiManager, showing the tiles before the timer starts. Taps arrive in OnSelectHai,
 * which removes pairs with the same ID, scores them and calls CheckStatus to detect a cleared
 * board or one with no free matching pair. Each removal pushes one entry on four parallel stacks:
 * undo pops them together, SaveContinuData writes them out on pause, and ContinueFromData replays
 * them. Hints, undos and retries are limited by counters unless the retry count holds the infinite
 * value, and with UsePiece set, exhausted actions can be bought with crystal pieces through a
 * server call.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ShanghaiLib;
using System;
using System.Linq;
using UniLibInternal;

namespace Obnedor
{
	/// <summary>
	/// Unity runs Start as a coroutine and calls Update every frame. commonManager, used for scene
	/// parameters, popups, audio and the black-hole value, is inherited rather than declared here.
	/// </summary>
	public class ShanghaiSceneManager : SceneBase
	{
		/// <summary>
		/// Sentinel that RoundStart puts into hint. UpdateHintState treats hint == -2 as "no paid
		/// hint shown yet", which lets a repeat of the last free hint pass without charging a
		/// piece.
		/// </summary>
		private const int HINT_RESET_COUNT = -2;
		/// <summary>
		/// Infinite retries are encoded by StageRetryCnt holding exactly this value, so
		/// IsInfiniteStageRetryCount is true whenever the count equals 4. In that mode HintCount
		/// and UndoCount report max + 1 and undoNum is never raised.
		/// </summary>
		private const int INFINITE_STAGE_RETRY_COUNT = 4;
		/// <summary>
		/// DelayStageRetry waits this many seconds after starting the 0.9 s overlay fade, so the
		/// fade has ended before the retry window opens.
		/// </summary>
		private const float DELAY_TO_FADE_OUT_TIME = 1.1f;

		[SerializeField]
		private CrystalPieceView crystalPieceView;
		[SerializeField]
		private GameObject debugBox;
		/// <summary>
		/// Stage number looked up in dataManager.StageData when no stage arrives through
		/// nextSceneParm and there is no saved round.
		/// </summary>
		[SerializeField]
		private int DebugStageNum = 1; 
		/// <summary>
		/// Per-round limit of free hints; HintCount is this minus hintList.Count.
		/// </summary>
		[SerializeField]
		private int maxHintNum = 3;
		/// <summary>
		/// Per-round limit of undos; UndoCount is this minus undoNum.
		/// </summary>
		[SerializeField]
		private int maxUndoNum = 3;
		[SerializeField]
		private UITexture background;
	    [SerializeField]
		private UISprite titleLogoSprite;
		public GameObject targetPanel;

		[SerializeField]
		public UIAtlas haiAtlas;

		[SerializeField]
		private UIRoot root;

		[SerializeField]
		private UICustomFontLabel gameTime;

		[SerializeField]
		private UITexture BgRect;

		[SerializeField]
		private GameObject BossTexture;

		/// <summary>
		/// CreateHaiView scales the board's bounds to fit this size, in panel units, keeping the
		/// aspect ratio.
		/// </summary>
		[SerializeField, Compact]
		private Vector2 haiAreaSize = new Vector2(700, 600);

		[SerializeField]
		private UISprite unlockButtonSprite;

		// 牌の可能操作状態がなくなったら表示するエフェクト
		[SerializeField]
		private GameObject touchBlocker;

		[SerializeField]
		private UITexture GameOverFadeOut;

		[SerializeField]
		private Texture2D stage_bg_a;
		[SerializeField]
		private Texture2D stage_bg_b;
		[SerializeField]
		private Texture2D stage_bg_default;

        [SerializeField]
        private MainGameMenu menu;

		[SerializeField]
		private GameObject haiRoot;

		//////////////////////////////////////////////////////////////////////
		// メンバ変数

		// シャンハイライブラリ
		public ShanghaiManager sm;
		// ゲームオブジェクト集合
		public List<HaiDisplayObject> hdoList;
		
		// ゲームループ制御
		private bool isRoundStarted = false;
		/// <summary>
		/// OnSelectHai accepts taps only when isRoundStarted and isHaiSelectable are both true.
		/// ShowHaiView sets both after the fade-in, DelayStageRetry clears isHaiSelectable, and
		/// CheckStatus clears isRoundStarted when the board is empty.
		/// </summary>
		private bool isHaiSelectable = false; // 牌を選択可能状態
		/// <summary>
		/// True once ContinueFromData has restored a suspended round. Start and LoadModelBG then
		/// skip RoundStart, the intro animation and the boss description popup.
		/// </summary>
		private bool isContinue = false;
		/// <summary>
		/// Start polls this before enabling the fade-in. LoadModelBG sets it true at the start and
		/// drops it to false only while an additive 3D boss or rank-up scene is loading.
		/// </summary>
		private bool isFinishLoadModel = false;
		
		// 選択牌
		public HaiDisplayObject selectedHaiObject {
			// First tile of a pending pair, or null when nothing is selected. RoundStart,
			// ResetSelectHai and a completed match reset it.
			get; private set;
		}

		// 保存しておくべき情報
		private TextAsset datFile;

		/// <summary>
		/// Built by ShowStageClearWindow and handed to the clear popup.
		/// </summary>
		private ClearResultData clearResult;

		public int BossStageCnt {
			// One-based number of the boss board being played, and 0 outside boss mode. Because it
			// is one-based it also indexes the next board in BossDataColumn: index n holds board n
			// + 1.
			get; private set;
		}

		
		// やらかし度
		public int UndoCount {
			// Example: maxUndoNum 3 and undoNum 1 give 2. In infinite mode it reports 4, one above
			// the limit, so the label never reaches zero.
			get {
				if (IsInfiniteStageRetryCount()) {
					return maxUndoNum + 1;
				} else {
					return maxUndoNum - undoNum;
				}
			}
		}

		// ステージ再挑戦回数
		public int StageRetryCnt {
			// After the tutorial this starts at Consts.MAX_STAGE_RETRY_COUNT. RetryStage lowers it
			// through AddStageRetryCount, and it is saved under retry_num.
			get; private set;
		}
		
		// ヒントできる残り回数
		public int HintCount {
			// Example: maxHintNum 3 with two recorded hints gives 1. Paid hints are stored in the
			// hint field instead of hintList, so they do not lower this.
			get {
				if (IsInfiniteStageRetryCount()) {
					return maxHintNum + 1;
				} else {
					return maxHintNum - hintList.Count;
				}
			}
		}

		public bool IsExistHelpList {
			get {
				return hintList.Count > 0;
			}
		}

		public bool IsExistUndoBuffer {
			get {
				return undoBuffer.Count > 0;
			}
		}

		/// <summary>
		/// Set by OpenDeadlockPopup and cleared again by a hint, an undo or a retry.
		/// </summary>
		public bool IsDeadlocked {
			get; private set;
		}

		/// <summary>
		/// Records the menu action requested last; the hint, undo, retry and unlock handlers set it
		/// before any popup opens.
		/// </summary>
		public MainGameMenu.ButtonType SelectMenu {
			get; set;
		}

		// 現在実行中のステージ番号
		// 各ステージでの牌の山作成でStageNumを上書きする場合があるためJsonから復元したデータはStageDataに入る
		// なのでStageDataColumnの参照はここに保存しておくようにする
		private ModelBgSceneBase modelBg;
		/// <summary>
		/// BossStageChange and SimpleBossStageChange replace this mid-scene with a clone of the
		/// next boss board's data.
		/// </summary>
		private StageDataColumn stageData;

		/// <summary>
		/// Undos used this round. RoundStart resets it except between boss boards,
		/// UpdateButtonLabel zeroes it in infinite mode, and buying an undo with pieces lowers it
		/// by one.
		/// </summary>
		private int undoNum = 0;
		public int CurrentStageNum {
			get {
				return stageData.StageNum;
			}
		}

		/// <summary>
		/// Seed drawn in RoundStart and passed to CreateHaiView. ContinueFromData passes the saved
		/// value back to CreateHaiView to rebuild the saved layout before replaying removals.
		/// </summary>
		private int SaveRandSeed = 0;

		// ヒント表示状態
		private int hint = HINT_RESET_COUNT;
		/// <summary>
		/// pairIDs of the free hints shown this round, in order. Asking twice in a row for the same
		/// pair adds only one entry.
		/// </summary>
		private List<int> hintList = new List<int>();

        //////////////////////////////////////////////////////////////////////
        // 牌移動の操作をUndoするためのバッファ
        private Stack<HaiDisplayObjectPair> undoBuffer = new Stack<HaiDisplayObjectPair>();
		/// <summary>
		/// getScoreHistory, prevCategory and prevScoreHaiType move in lockstep with undoBuffer.
		/// Each removed pair pushes one entry on all four, with a score of 0 when scoring is off,
		/// and an undo pops all four to restore the previous category and last scored type.
		/// </summary>
		private Stack<int> getScoreHistory = new Stack<int>();
		private Stack<ushort> prevCategory = new Stack<ushort>();
		private Stack<uint> prevScoreHaiType = new Stack<uint>();
		
		/// <summary>
		/// Two tiles removed together; undo calls Respone on both, and the save stores their
		/// haiObject ids.
		/// </summary>
		private class HaiDisplayObjectPair {
			public HaiDisplayObjectPair(HaiDisplayObject a, HaiDisplayObject b) {
				hai1 = a;
				hai2 = b;
			}
			public HaiDisplayObject hai1 {
				get; private set;
			}
			public HaiDisplayObject hai2 {
				get; private set;
			}
		};

		[SerializeField]
		private UICustomFontLabel hintButtonLabel;
		[SerializeField]
		private UICustomFontLabel undoButtonLabel;
		[SerializeField]
		private UICustomFontLabel retryButtonLabel;
		[SerializeField]
		private GameObject[] effectBase;

		[SerializeField]
		private GameObject HidenCollider;
		[SerializeField]
		private GameObject DrawRankUp;
		[SerializeField]
		private UILabel DrawRankUpLabel;
		[SerializeField]
		private GameObject StartCollider;

		[SerializeField]
		private GameObject ScoreBar;
		[SerializeField]
		private AudioClip[] gameSE;

		[SerializeField]
		private AudioClip selectHaiSnd;

		[SerializeField]
		private UICustomFontLabel ScoreLabel;
		[SerializeField]
		private GameObject[] ScoreStars;
		[SerializeField]
		private AnimationCurve StarAnimation;
		[SerializeField]
		private GameObject ArankLine;
		[SerializeField]
		private GameObject ScoreActivity;
		/// <summary>
		/// ScoreHaiCount counts the pairs scored this round and multiplies each pair's score.
		/// ScoreHaiCombo counts consecutive pairs of the same category. ScoreHaiType holds the type
		/// ID of the last scored pair, for the same-type bonus.
		/// </summary>
		private int ScoreHaiCount = 0;
		private uint ScoreHaiType = 0;
		private int ScoreTotal = 0;
		private ushort ScoreCategory = 0;
		/// <summary>
		/// RankMaxNum and HaiKazu are set in Start from the stage dat file and scale the score bar
		/// and the rank.
		/// </summary>
		private int RankMaxNum = 0;
		private int HaiKazu = 0;
		private int ScoreHaiCombo = 1;
		private bool StageClearFlag;
		/// <summary>
		/// OnStartSkip clears this so ShowHaiView shows the remaining tiles at once; NewStage sets
		/// it again.
		/// </summary>
		private bool isStartSkip = true;
		private int LimitTime = 1200;

		/// <summary>
		/// Boards of the current boss stage, filled once in Start from the area's boss prefab;
		/// BossStageCnt walks through them.
		/// </summary>
		private List<StageDataColumn> BossDataColumn = new List<StageDataColumn>();

		private readonly int[] StageBH = new int[] {
			4, 8, 9, 13, 14, 17, 18, 19, 22, 23, 24, 28, 29, 32, 33, 34, 37, 38, 39, 41, 42, 43, 44, 47, 48, 49,
			52, 53, 54, 56, 57, 58, 59, 60, 61, 62, 63, 64, 67, 68, 69, 72, 73, 74, 76, 77, 78, 79, 80, 81, 82,
			83, 84, 87, 88, 89, 92, 93, 94, 96, 97, 98, 99, 101, 102, 103, 104
		};

		[SerializeField]
		private UITexture fadeTexture;

		[SerializeField]
		private GameObject tips;

		[SerializeField]
		private UILabel tipsLabel;

		// 開始数秒まで牌を非表示にし、その後制限時間を動かすのに使用するタイマー
		private CountUpTimer2 roundTimer;

        /// <summary>
        /// Holds the black-hole menu or retry window so UnlockFinishedSPoint can hide its
        /// LimitedWord.
        /// </summary>
        private StageBHMenuWindow stageUI;

		/// <summary>
		/// Set when the retry window opens; Start skips the BGM setup when it is already set.
		/// </summary>
		private bool isGameOver = false;
		/// <summary>
		/// Set when switching to the next boss board so that the following RoundStart keeps hint
		/// and undo usage; RoundStart clears it.
		/// </summary>
		private bool isBossBattle = false;

		/// <summary>
		/// Read once in Start from nextSceneParm, or restored from save data. When set, exhausted
		/// hints, undos and retries become crystal-piece purchases.
		/// </summary>
		public bool UsePiece {
			get; private set;
		}

		/// <summary>
		/// Lets Update fade fadeTexture out once Start has finished loading.
		/// </summary>
		private bool onFadeIn = false;

        private DataManager dataManager;
		private BossAnimationControl BossAnimation;

		/// <summary>
		/// A value of 1 triples every pair's score and, combined with freePlay in Start, turns on
		/// infinite retries.
		/// </summary>
		public int purchased { get; private set; }

		/// <summary>
		/// Timer callback for both ticks and completion; it shows the elapsed seconds truncated to
		/// int.
		/// </summary>
		private void TimeUpdate(CountUpTimer2 timer) {
			gameTime.text = ObnedorTools.FormatTime((int)timer.timeCount);
		}

        // Use this for initialization
		IEnumerator Start ()
		{
			int cnt = 0;

			// ゲーム終了フラグ初期化
			isGameOver = false;
			
			// ランダムシード初期化
			UnityEngine.Random.seed = (int)DateTime.Now.Ticks;
			
			// 牌オブジェクトリスト初期化
			hdoList = new List<HaiDisplayObject>();
			
			// ライブラリのインスタンス
			sm = new ShanghaiManager(0);
            
			// Kept for the whole scene; it is the source of ContinueJson, stage lists, area and
			// save writes.
			dataManager = commonManager.GetOptionManager<DataManager>();
            
            // Destroys the shared fade veil and hides the fade root; this scene fades in through
            // its own fadeTexture in Update.
            DisableFadeInOutRoot();
            titleLogoSprite.spriteName = "common_title_rogo_shanghai_jp";
            // Tip text is shown only for a Japanese system language; otherwise the tips object is
            // destroyed.
            if(ObnedorTools.isSystemLanguageJapanese()) {
                ShowTips();
            } else {
                Destroy(tips);
            }
            // Switches touch effects to manual mode. PlayTouchEffect then plays them only for taps
            // handled here, outside the tiles.
            SettingTouchEffect();

			// Retries stay infinite until the play-stage tutorial flag is set, which
			// GotoStageSelect does.
			bool isPlayedTutorial = PlayerPrefsManager.IsFinishTutorial(PlayerPrefsManager.TutorialType.PlayStage);
			if (!isPlayedTutorial) {
				OnInfiniteStageRetryCount();//チュートリアルの時は無限で
            } else {
				this.StageRetryCnt = Consts.MAX_STAGE_RETRY_COUNT;
			}

			// Labels are written before the board exists, from the counts set just above.
			UpdateButtonLabel();

			// ゲームタイマー初期化
			roundTimer = NGUITools.AddChild<CountUpTimer2>(this.gameObject);
			// Both callbacks update the time label, so the final value is shown as well.
			roundTimer.onUpdate = TimeUpdate;
			roundTimer.onComplete = TimeUpdate;

			// ここにくる前にStageDataのjsonを作っておく
			// 配置物の設定がここにstageDataとして乗ってくる
			// stageDataのDatファイルをもとに牌、単純牌をセッティングする
			if (dataManager.ContinueJson != null) {
				// A saved round takes priority over any stage passed in. ContinueFromData rebuilds
				// the board, stacks and timer and clears the saved data.
				yield return StartCoroutine(ContinueFromData());
				isContinue = true;
			} else {
				// Otherwise the stage comes from the scene parameter, whose key is removed once
				// read; without it, DebugStageNum selects the stage from dataManager.
				if (commonManager.nextSceneParm.ContainsKey (NextSceneParamKey.StageLevelParam)) {
					tips.SetActive (true);
					object obj = commonManager.nextSceneParm [NextSceneParamKey.StageLevelParam];
					this.datFile = obj as TextAsset;
					this.stageData = obj as StageDataColumn;

					// キーを使い終わったので捨てておく
					commonManager.nextSceneParm.Remove (NextSceneParamKey.StageLevelParam);

					// Boss戦の処理を開始するときに
					if (this.stageData.Mode == 2) { // Mode 2 == ボス戦モード
						// Boss boards are counted from 1; 0 means a normal stage.
						BossStageCnt = 1;
					}
				} else {
					tips.SetActive (true);
					this.stageData = dataManager.StageData.StageList.Find((StageDataColumn obj) => {
						return obj.StageNum == DebugStageNum;
					});

					// Boss戦の処理を開始するときに
					if (this.stageData.Mode == 2) { // Mode 2 == ボス戦モード
						BossStageCnt = 1;
					}
				}
			}

			commonManager.SelectStageData = this.stageData;


			// Boss boards load only while BossDataColumn is empty, so a continued boss round fills
			// it here too. The prefab is chosen by constellation index + 1, and only entries with
			// the current StageNum are kept, as clones, in prefab order.
			if (stageData.Mode == 2 && BossDataColumn.Count == 0) {
				int areaIndex = StageDataUtil.GetConstellationIndex(dataManager.CurrentArea) + 1;
				StageManager stagemanager = ObnedorTools.CreateFromResourcePrefabInParent<StageManager>("Prefabs/Shanghai/BossData" + areaIndex, this.gameObject);
				StageData sd = GameObject.Instantiate(stagemanager.stagedata) as StageData;
				foreach(StageDataColumn sdc in sd.StageList) {
					if(sdc.StageNum == stageData.StageNum) {
						BossDataColumn.Add (sdc.Clone() as StageDataColumn);
					}
				}
			}

            // The background is loaded before the round starts. LoadModelBG decides which path
            // later fades in the tiles and can hold isFinishLoadModel false.
            yield return StartCoroutine(LoadModelBG());

			// A new game generates a fresh seed and board, with every tile at alpha 0 until
			// ShowHaiView fades them in.
			if (!isContinue) {
				RoundStart(true);
			}
			
			// WaitForSeconds(0) still yields, so this checks once per frame until the boss or
			// rank-up 3D scene reports that it has loaded.
			while (isFinishLoadModel == false) {
				yield return new WaitForSeconds (0);
			}

			onFadeIn = true;

			// 3Dモデル用処理REQUEST003対応
			if (modelBg != null) {
				// With a 3D background, the animation-end handler set in LoadModelBG starts the
				// tile fade-in; a continued game skips the animation instead.
				if (!isContinue) {
					// 読み込み完了を待たずにアニメーションを再生して読み込み完了時に牌配置を開始する
					modelBg.PlayAnim ();
				} else {
					modelBg.SkipAnim ();
				}
			} else {
				// Without a 3D background, a new normal stage fades its tiles in right away, and a
				// new boss stage (BossStageCnt not 0) does not start ShowHaiView here. A continued
				// game shows its tiles without fade and resumes the timer.
				if (!isContinue) {
					if (BossStageCnt == 0 || isContinue) {
						StartCoroutine(ShowHaiView (true));
					}
				} else {
					StartCoroutine(ShowHaiView (false));
				}
			}

			if (stageData != null) {
		        // Example label: the first of three boss boards shows 1/3; the boss transition
		        // coroutines update it.
		        if (stageData.isRankUp == true && stageData.isCleared == false && stageData.Mode == 2) { // Mode 2 == ボス戦モード
		            DrawRankUp.SetActive (true);
					DrawRankUpLabel.text = string.Format ("{0}/{1}", BossStageCnt, BossDataColumn.Count);
		        } else {
                    DrawRankUp.SetActive(false);
                }
			}

			if (stageData != null) {
				if(!isGameOver) {
					// Track choice: black-hole value 2, or an uncleared rank-up stage, gets the
					// hard track; any other stage gets the normal one. NewStage, RetryStage and
					// UndoLastMinuteGetHaiBGM repeat the same choice.
					if(commonManager.bhManager.BlackHole == 2) {
						BGMManager bgmManager = commonManager.GetOptionManager<BGMManager>();
						bgmManager.StartBGM(BGMManager.BGMType.Game_hard, true, true);
					} else {
						BGMManager bgmManager = commonManager.GetOptionManager<BGMManager>();
						if (stageData.isRankUp == true && stageData.isCleared == false) {
							bgmManager.StartBGM(BGMManager.BGMType.Game_hard, true, true);
						} else {
							bgmManager.StartBGM(BGMManager.BGMType.Game_noarml, true, true);
						}
						Debug.Log("soundBGM1");
					}
				}
			}

			// 難易度の計算
			//SERIALIZEできないので、datfileもともにスタージの設定からする必要がある
			HaiKazu = ShanghaiManager.getHaiNumFromDatFile(stageData.DatFile.bytes);

		    // HaiKazu, the tile count read from the dat file bytes, sets the maximum score here
		    // and the rank in CheckRank.
		    RankMaxNum = ShLib.CheckMaxScore(HaiKazu, false);

			// The bar fill is the score over the maximum, clamped to 1; for example 500 / 2000 =
			// 0.25. On a new game ScoreTotal is still 0.
			float barlength = (float)ScoreTotal / RankMaxNum;
			barlength = barlength > 1 ? 1 : barlength;

			ScoreBar.transform.localScale = new Vector3(barlength, 1, 1);

			int ArankNum = ShLib.CheckMaxScore(HaiKazu, true);
			// The A-rank line moves right by its share of the maximum times 130, added to its
			// current x. For example, 1500 / 2000 × 130 = 97.5.
			float arank_Pos = (float)ArankNum / RankMaxNum * 130;
			ArankLine.transform.localPosition = new Vector3(ArankLine.transform.localPosition.x + arank_Pos, ArankLine.transform.localPosition.y, 1);

		    int RankTemp = ShLib.CheckRank(HaiKazu, ScoreTotal);
			// Stars below the current rank grow from their resting scale of 0.2 to 0.6. Because of
			// the ScoreTotal check, only a continued game with a score lights stars at this point.
			for(int i=0;i<ScoreStars.Length;++i){
				GameObject go = ScoreStars[i];
				if(i <= RankTemp-1){
		            if (ScoreStars[i].transform.localScale.x == 0.2f && ScoreTotal != 0) {

						TweenScale ts = TweenScale.Begin(ScoreStars[i], 0.8f, new Vector3(0.6f, 0.6f, 1f));
						ts.animationCurve = StarAnimation;
		            }
		        }
		    }
		
			// ステージクリア状態判定フラグ更新
			StageClearFlag = stageData.isCleared;

			// TutorialMainGame is enabled only while the play-stage tutorial is unfinished.
			if (!isPlayedTutorial) {
				TutorialMainGame tutorial = GetComponent<TutorialMainGame>();
				tutorial.enabled = true;
			}


			// A continued boss round past its first board jumps the boss animation to the board
			// before the current one; for example, board 3 plays index 1.
			if (BossStageCnt > 1 && stageData.Mode == 2 && isContinue) {
				BossAnimation.GotoPlayAt(BossStageCnt-2);
			}

			// Scene parameters are removed after reading so they apply to this entry into the
			// scene only.
			if(commonManager.nextSceneParm.ContainsKey(NextSceneParamKey.UsePiece) == true) {
				UsePiece = (bool)commonManager.nextSceneParm[NextSceneParamKey.UsePiece];
				commonManager.nextSceneParm.Remove(NextSceneParamKey.UsePiece);
			}

			if(commonManager.nextSceneParm.ContainsKey(NextSceneParamKey.StageData) == true) {
				StageInfo.StageData data = (StageInfo.StageData)commonManager.nextSceneParm[NextSceneParamKey.StageData];
				purchased = data.purchased;
				// For 0/1 values the OR is 1 when either flag is 1; retries then become infinite
				// and the labels are refreshed.
				int isFreePlay = data.freePlay | data.purchased;
				if(isFreePlay == 1) {
					OnInfiniteStageRetryCount();
					UpdateButtonLabel();
				}
				commonManager.nextSceneParm.Remove(NextSceneParamKey.StageData);
			}

			// クリスタルピースの残数に合わせて表示を制御する
			if(UsePiece) {
				// The piece counter is shown only when pieces can be spent.
				crystalPieceView.gameObject.SetActive(true);
				UpdateCrystalPieceView();
			}
		}

		/// <summary>
		/// Copies the cached status count into the view; SendCrystalPiecePayment calls this after
		/// the server reply has updated the status.
		/// </summary>
		public void UpdateCrystalPieceView() {
			ShanghaiStatus status = UserDataUtil.GetShanghaiStatus();
			crystalPieceView.CrystalPieceCount = status.CrystalPieceCnt;
		}

        private void DisableFadeInOutRoot() {
            Destroy(commonManager.fadeVeil.gameObject);
            commonManager.fadeInOutRoot.SetActive(false);
        }

        /// <summary>
        /// Shows tip text passed through nextSceneParm and removes the key; without the key, the
        /// label keeps its current text.
        /// </summary>
        private void ShowTips() {
            if (commonManager.nextSceneParm.ContainsKey(NextSceneParamKey.Tips)) {
                tipsLabel.text = commonManager.nextSceneParm[NextSceneParamKey.Tips].ToString();

                commonManager.nextSceneParm.Remove(NextSceneParamKey.Tips);
            }
        }

        //タッチエフェクトのセッティング
        private void SettingTouchEffect() {
            TouchEffectManager touchEffectManager = commonManager.TouchEffectManager;
            touchEffectManager.IsManual = true;
        }

		/// <summary>
		/// Chooses the background for stageData along one of three paths: a normal or
		/// already-cleared stage, a boss board after the first, or the rank-up intro. With the 3D
		/// option each path loads an additive scene, and the coroutine ends only when that scene
		/// has finished loading; otherwise it sets a flat texture and ends at once.
		/// </summary>
		IEnumerator LoadModelBG ()
		{
			AssetBundleManager abMng = AssetBundleManager.Instance;
			string[] bgTextures = {
				"stage_bg_a",
				"stage_bg_sakura",
				"stage_bg_d",
				"stage_bg_sea",
				"stage_bg_c",
				"stage_bg_water_fall",
				"stage_bg_machupichu",
				"stage_bg_wall",
				"stage_bg_b"
			};

			string[] sceneURLs = {
				"ns_bg_a_all",
				"ns_bg_sakura_all",
				"ns_bg_d_all",
				"Sea",
				"ns_bg_c_all",
				"WaterFall",
				"machupichu",
				"wall"
			};
			// With 3D on, the flat background is hidden.
			bool isEnable3d = OptionManager.Instance.Is3dView;
			if (isEnable3d) {
				background.gameObject.SetActive (false);
			}
            SceneLoader loader = null;

			Debug.Log("StageStatus =" + BossDataColumn.Count + "  >> = " + stageData.isRankUp+"  >> = "+stageData.isCleared );
			// Set true before branching; only the boss and rank-up 3D paths set it back to false
			// until their scene has loaded.
			isFinishLoadModel = true;
			// Normal path: rank-up is off or the stage is already cleared.
			if ((stageData == null || stageData.isRankUp == false || stageData.isCleared)) {
				// Black-hole value 2 on an uncleared stage uses its own 3D scene; this branch sets
				// no flat texture.
				if (commonManager.bhManager.BlackHole == 2 && !stageData.isCleared) { //ブラックホールの時は特別処理
					loader = SceneLoader.Create ("ns_bg_bh_all", SceneLoader.LoadType.Additive);
				} else {
					ShanghaiStatus status = UserDataUtil.GetShanghaiStatus();
						int areaIndex = StageDataUtil.GetConstellationIndex(status.CurrentArea);

						// Global zero-based stage index: each earlier area contributes
						// AREA_STAGE_COUNT, areas after CAT add EXTRA_MOUSE_AREA_STAGE_COUNT, and
						// for MOUSE that extra count is subtracted instead, floored at 0.
						int totalStageNum = (areaIndex * Consts.AREA_STAGE_COUNT);
						if (status.CurrentArea > SELECTED_AREA.CAT) {
							totalStageNum += Consts.EXTRA_MOUSE_AREA_STAGE_COUNT;
						}

						int stageNum = stageData.StageNum + totalStageNum - 1;
						if (status.CurrentArea == SELECTED_AREA.MOUSE) {
							stageNum = Mathf.Max (stageNum - Consts.EXTRA_MOUSE_AREA_STAGE_COUNT, 0);
						}
						if (isEnable3d) {
							// The scene is picked by stage group, index /
							// CONSTELLATION_STAGE_COUNT, wrapped over the 8 entries; for example,
							// group 9 gives 9 % 8 = 1, the second scene.
							loader = SceneLoader.Create (sceneURLs [stageNum / Consts.CONSTELLATION_STAGE_COUNT % sceneURLs.Length], SceneLoader.LoadType.Additive);
							// Once the scene has loaded, the model runs Load. For a new game its
							// callback starts the round and sets the animation-end handler, which
							// opens the boss description popup for an uncleared boss stage and
							// otherwise fades in the tiles.
							loader.onFinished += () => {
								modelBg = ObnedorTools.FindObject<ModelBgSceneBase> ();
								if (modelBg != null) {
									modelBg.Load (() => {
										if (!isContinue) {
											isFinishLoadModel = true;
											RoundStart (true);
											modelBg.OnFinishAnimEvent = () => {
												
												if(stageData.Mode == 2 && !stageData.isCleared)
												{
													OpenDescriptionBossBattlePopup ();
												} else{
													StartCoroutine(ShowHaiView (true));
												}
												
											};
										}
									});
								}
							};
						} else {
							// The flat texture uses the same group index. The first texture comes
							// from a serialized field, and the others come from the stage_bg asset
							// bundle.
							string assetURL = bgTextures [stageNum / Consts.CONSTELLATION_STAGE_COUNT % sceneURLs.Length];
							if (assetURL == "stage_bg_a") {
									background.mainTexture = stage_bg_a;
							} else {
									background.mainTexture = abMng.GetAsset ("stage_bg", assetURL) as Texture2D;
							}
						}

						ScoreActivity.SetActive (true);
					
				}
			} else if ((BossDataColumn.Count > 1 && BossStageCnt > 1 && stageData.Mode == 2) || BossDataColumn.Count == 1) {
				//Boss戦時
				if (BossStageCnt == 1 && !isContinue) {
					// Only the first board of a fresh boss stage opens the description popup.
					OpenDescriptionBossBattlePopup ();
				}

				// Boss path, taken for a board after the first when there are several, or whenever
				// only one board exists. The boss prefab for this area and stage is found and
				// initialised here.
				BossAnimation = StageDataUtil.FindBossPrefab (BossTexture, dataManager.CurrentArea, stageData.StageNum);
				BossAnimation.setInit (dataManager);

				if (isEnable3d) {
					isFinishLoadModel = false;
					// The 3D boss background loads additively; isFinishLoadModel stays false until
					// it has loaded, which keeps Start in its wait loop.
					loader = SceneLoader.Create ("ns_bg_boss_beginner", SceneLoader.LoadType.Additive);
					loader.onFinished += () => {
						isFinishLoadModel = true;
					};
				} else {
					background.mainTexture = stage_bg_default;
				}
				if (isContinue) {
					StartCoroutine (ShowHaiView (false));
				}
				// The score UI appears only on the last boss board, the only board where pairs are
				// scored.
				if (BossDataColumn.Count == BossStageCnt) {
					ScoreActivity.SetActive(true);
				}
			} else {
				//REQUEST021対応
				if (stageData.Mode == 2 && !isContinue) {
					// Rank-up intro path: a boss-mode stage on a fresh game opens the description
					// popup first.
					OpenDescriptionBossBattlePopup ();
				}

				//ReadyまたはGoの時
				BgRect.gameObject.SetActive (true);
				if (isEnable3d) {
					isFinishLoadModel = false;
					loader = SceneLoader.Create ("ns_bg_b_all", SceneLoader.LoadType.Additive);
					loader.onFinished += () => {
						modelBg = ObnedorTools.FindObject<ModelBgSceneBase> ();
						if (modelBg != null) {
							modelBg.Load (() => {
								// After the intro animation, tiles fade in only for a single-board
								// or non-boss stage; otherwise ShowHaiView is not started here.
								modelBg.OnFinishAnimEvent = () => {
									if (BossDataColumn.Count == 1 || stageData.Mode != 2) {
										StartCoroutine (ShowHaiView (true));
									}
								};
								isFinishLoadModel = true;
							});
						}
					};
				} else {
					background.mainTexture = stage_bg_b;
				}

				if (stageData.Mode != 2) {
						ScoreActivity.SetActive(true);
				} else if (BossDataColumn.Count == BossStageCnt) {
						ScoreActivity.SetActive(true);
				}
			}

			// A further onFinished handler lets the coroutine wait for the additive scene; without
			// 3D, loader stays null and there is nothing to wait for.
			if (isEnable3d) {
				bool isModelBGLoadFinish = false;
				loader.onFinished += () => {
					isModelBGLoadFinish = true;
				};
	
				// ModelBGのシーン読み込みと牌配置処理のシーン読み込みを同期させたい
				while (!isModelBGLoadFinish) {
					yield return null;
				}
			}
		}

		//牌配置を生成とstageDataの設定
		private void CreateHaiView(int rand)
		{
			// Reads the stacking count and pair rate from stageData, seeds the library, builds the
			// board, then scales targetPanel to fit haiAreaSize.
			int stackingCount = 0;
			float set24Rate = 0;

			if(stageData != null) {
				// Black-hole layout: Random is reseeded from bhManager.saveDate, so the same saved
				// value gives the same roll. Range(4, 6) on ints returns 4 or 5, and the tile
				// count adds 7 for 144 tiles, 4 for 108, or 2 otherwise; for example, 144 tiles
				// and a roll of 5 give 12. The pair rate is forced to 1.
				if(commonManager.bhManager.BlackHole == 2) {
					UnityEngine.Random.seed =  commonManager.bhManager.saveDate;
					UnityEngine.Random.Range (0, StageBH.Length);//1度呼ばないと、ダメらしい。
					int stackNumBH = UnityEngine.Random.Range(4, 6);
						
					int b = ShanghaiManager.getHaiNumFromDatFile(stageData.DatFile.bytes);

						stackingCount = stageData.StackingCount;
						set24Rate = 1f;
						if(b == 144) {
							stackingCount = stackNumBH + 7;
						} else if(b == 108) {
							stackingCount = stackNumBH + 4;
						} else {
							stackingCount = stackNumBH + 2;
						}


				} else {
					stackingCount = stageData.StackingCount;
					set24Rate = stageData.Set24Rate;
				}
				// datFile is taken from stageData; when stageData is null, the field set in Start
				// is kept.
				datFile = stageData.DatFile;
			}
			
			// The seed goes to the library before matMake. ContinueFromData passes the saved seed
			// through here to rebuild the saved layout.
			sm.SetRandomSeed (rand);
			LoadNewMat (datFile, set24Rate, stackingCount, true);
			
			Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds (targetPanel.transform);
			// Example: bounds of 1000 × 500 against 700 × 600 give scaleX 0.7 and scaleY 1.2, and
			// the smaller value, 0.7, fits both axes.
			float scaleX = haiAreaSize.x / bounds.size.x;
			float scaleY = haiAreaSize.y / bounds.size.y;
			
			// アスペクト比を考慮する
			float scale = Mathf.Min (scaleX, scaleY);
			
			targetPanel.transform.localScale = new Vector3 (scale, scale, 1);
			// Shifting by −center × scale puts the centre of the bounds at the panel origin.
			targetPanel.transform.localPosition = bounds.center * -scale;
		}
		
		// 新規アンドゥバッファでゲームを開始する。
		// isBossBattleのときは、ハイスコアの更新を行わない
		private void RoundStart(bool newMat)
		{
			// Resets selection and the round flags so taps are ignored until ShowHaiView finishes.
			isRoundStarted = false;
			isHaiSelectable = false;
			selectedHaiObject = null;
			hdoList.ForEach( (obj) => {
				obj.SetSelect(false);
			});

			StartCollider.SetActive(true);
			
			// Between boss boards, hint and undo usage carry over, and isBossBattle is consumed
			// here.
			if (isBossBattle) {
				isBossBattle = false;
			} else {
				hintList.Clear();
				undoNum = 0;
			}

			ScoreHaiCount = 0;
			ScoreHaiCombo =1;
			ScoreCategory = 0;
			ScoreHaiType = 0;

			// hint returns to the −2 sentinel, which re-enables the free-repeat check in
			// UpdateHintState.
			hint = HINT_RESET_COUNT;

			//牌の取れた時の+バーの数字の表示初期化
			UpdateCurrentScore(0);

			// All undo and score stacks are emptied together so they stay aligned.
			undoBuffer.Clear();
			
			prevCategory.Clear();
			prevScoreHaiType.Clear();
			getScoreHistory.Clear();

			UpdateButtonLabel();

			// When hints carry over, the last entry becomes −1, so the next hint adds a fresh
			// entry even for the same pair.
			if (hintList.Count > 0) {
				hintList[hintList.Count-1] = -1;
			}
			hdoList.ForEach( (obj) => {
				obj.isFuse=false;
			});
			
			// ROUND START
			if (newMat) {
				// A new board gets a reset timer and a seed from 0 to 19,999,999, which is kept
				// for saving. With newMat false, the layout and elapsed time are kept.
				roundTimer.Reset();
				SaveRandSeed = UnityEngine.Random.Range(0, 20000000);
				CreateHaiView(SaveRandSeed);
			}

			gameTime.text = ObnedorTools.FormatTime( (long)roundTimer.timeCount );
			// AllActivate calls Respone on every tile, so a retry restores the same board with
			// every tile back in place.
			AllActivate();

			if (newMat) {
				// New tiles start hidden for the staggered fade-in.
				hdoList.ForEach( (x) => {
					x.alpha = 0;
				});
			}
			
			return;
		}

		// 牌配置を表示する
		private IEnumerator ShowHaiView(bool isShowOrder) {
			// With isShowOrder, each tile fades in over 0.1 s, a new one starting every 0.033 s;
			// 144 tiles take about 4.75 s just to start. After a skip, the remaining tiles appear
			// at once. jiwa_count counts finished tiles, and the loop below waits until it reaches
			// the tile count.
			if (isShowOrder) {
			    int jiwa_count = 0;

				float time1 =0.1f;
				float time2 = 0.033f; //0.033は0.1/3

			    foreach (HaiDisplayObject hdo in hdoList) {
					if (isStartSkip) {
						TweenAlphaWithChildren ta = TweenAlphaWithChildren.Begin(hdo.gameObject,  time1, 1f);
						ta.from = 0;
						EventDelegate.Add(ta.onFinished, LambdaCallback.Create(gameObject, () => {
							jiwa_count++;
						}, true).Exec);
			    		yield return new WaitForSeconds(time2);
					} else {
						jiwa_count++;
						hdo.alpha = 1;
					}
			    }

			    while (true) {
			        if (jiwa_count >= hdoList.Count)
			            break;
			        yield return 0;
			    }
			}

			
			// Forces full alpha in case a fade stopped early.
			hdoList.ForEach((obj) => {
				obj.alpha = 1f;
			});

			//牌配置を見えるようにしてからタップを受け付ける
			isHaiSelectable = true;

			StartCollider.SetActive(false);
			isRoundStarted = true;


			// A shown order starts the timer from 0; otherwise the paused timer resumes.
			if (isShowOrder) {
				roundTimer.TimerStart(0f);
			} else {
				roundTimer.TimerReStart();
			}
			ShowGettableHais();
		}
		
		/// <summary>
		/// Stops the staggered fade of the remaining tiles and skips the 3D intro animation.
		/// </summary>
		public void OnStartSkip() {
			isStartSkip = false;
			if (modelBg != null) {
				modelBg.SkipAnim ();
			}
		}

		/// <summary>
		/// Called from every tile's onPress. Returns true when it selects a first tile or removes a
		/// pair, and false when the input is ignored or when the second tile does not match and
		/// becomes the new selection.
		/// </summary>
		public bool OnSelectHai(HaiDisplayObject hai) {
            if (!isRoundStarted || !isHaiSelectable) {
				return false;
			}

			if (selectedHaiObject == null) {
				
				selectedHaiObject = hai;
				
				selectedHaiObject.SetSelect(true);
				SEManager seManager = commonManager.GetOptionManager<SEManager>();
				seManager.PlayOneShot(selectHaiSnd);

				selectedHaiObject.SelectScalAnimation(targetPanel, true);

			} else { // ちがうインスタンスで、IDが同じだったら 
				
				SEManager seManager = commonManager.GetOptionManager<SEManager>();

				HaiDisplayObject obj1 = selectedHaiObject;
				HaiDisplayObject obj2 = hai;

				// A match needs equal type IDs and two different objects. Tapping the selected
				// tile again falls to the else branch and simply reselects it.
				if (obj1.haiObject.type.ID == obj2.haiObject.type.ID
					&& obj1 != obj2
					) {
					
					// The pair is pushed before removal so that undo can call Respone on both
					// tiles.
					undoBuffer.Push(new HaiDisplayObjectPair(obj1,obj2));

					hai.SetSelect(true);
					
					obj1.Kill(false);
					obj2.Kill(false);

					// オブジェクト単独では hintList のハンドリングが出来ないのでここでやる
					ClearHint(obj1.haiObject);			
					
					// Every tile rechecks its shadow after the removal.
					hdoList.ForEach((obj) => {
						obj.CheckShadowFlag();
					});

					//牌を取る処理
					int ran = UnityEngine.Random.Range(0, effectBase.Count());

					//ラインエフェクト
					GameObject effect1 = NGUITools.AddChild(targetPanel, effectBase[ran]);
					// One random index picks both the effect prefab and the sound, so they stay
					// paired. Each effect sits 10 units lower in z than its tile and destroys
					// itself when its animation completes.
					effect1.transform.localPosition = new Vector3(obj1.transform.localPosition.x, obj1.transform.localPosition.y, obj1.transform.localPosition.z - 10);
					effect1.GetComponent<SpriteAnimationOnComplete>().onComplete = (UISpriteAnimation sa) =>
					{
						GameObject.Destroy(effect1);
					};

					GameObject effect2 = NGUITools.AddChild(targetPanel, effectBase[ran]);
					effect2.transform.localPosition = new Vector3(obj2.transform.localPosition.x, obj2.transform.localPosition.y, obj2.transform.localPosition.z - 10);
					effect2.GetComponent<SpriteAnimationOnComplete>().onComplete = (UISpriteAnimation sa) =>
					{
						GameObject.Destroy(effect2);
					};

					seManager.PlayOneShot(gameSE[ran]);

					// アンドゥバッファに積んだ牌の情報でライブラリの表示可能状態を刷新する
					sm.updateSelectable();
					
					selectedHaiObject = null;
					
					//TWEEN
					obj1.SelectScalAnimation(targetPanel, false);
					obj2.SelectScalAnimation(targetPanel, false);

					//獲得点数の演算
					//フリープレイは三倍
					int mag = 0;
					int haiScore = 0;

					// Category multiplier: 9 for FISH or FRUIT, 7 for BALL, BIRD or FLOWER, and 5
					// otherwise.
					ushort cat = (ushort)obj1.haiObject.type.Category;
					
					if(cat == (ushort)ShanghaiLib.HaiCategory.FISH|| cat == (ushort)ShanghaiLib.HaiCategory.FRUIT) {
						mag = 9;
			        } else if (cat == (ushort)ShanghaiLib.HaiCategory.BALL ||cat == (ushort)ShanghaiLib.HaiCategory.BIRD|| cat == (ushort)ShanghaiLib.HaiCategory.FLOWER) {
						mag = 7;
					} else{
						mag = 5;
					}

					// The previous category is pushed before it changes so that undo can restore
					// it. A pair in the same category as the last raises the combo; any other
					// category resets it to 1.
					prevCategory.Push(ScoreCategory);
		            if (cat == ScoreCategory)
		            {
		                ScoreHaiCombo++;
		            }
		            else
		            {
		                ScoreCategory = cat;
		                ScoreHaiCombo = 1;
		            }

					// ボスの場合カウントしない
					bool countEnable = true;
					// On a boss stage only the last board scores. Earlier boards push 0 onto
					// getScoreHistory and leave the score, bar and stars untouched.
					if (stageData.Mode == 2) {
						if (BossDataColumn.Count > BossStageCnt) {
							countEnable = false;
						}
					}
					
					int haiTypeBonus = 0;
					// Same-type bonus: 50 when this pair's type ID equals the type ID of the
					// previous scored pair.
					prevScoreHaiType.Push(ScoreHaiType);
					if(countEnable)
					{
						//同種の追加点
						if(ScoreHaiType == obj1.haiObject.type.ID){
							haiTypeBonus = 50;
						} else {
							ScoreHaiType = obj1.haiObject.type.ID;

						}

		            	ScoreHaiCount  += 1;

						//獲得点数
		            	int freeBonusNum = purchased == 1 ? 3 : 1;
		            	// Example: multiplier 7, third scored pair, combo 2, same type, purchased:
		            	// ((7 × 3 × 2) + 50) × 3 = 276.
		            	haiScore = ((mag * ScoreHaiCount * ScoreHaiCombo) + haiTypeBonus) * freeBonusNum;
						ScoreTotal += haiScore;



					
						ScoreLabel.text = ScoreTotal.ToString();

						GameObject[] parents = new GameObject[]{obj2.gameObject,obj1.gameObject};
						ArrivalScore (parents, haiScore);
						
						// The bar is recomputed the same way as in Start, clamped to full.
						float barlength = (float)ScoreTotal / RankMaxNum;

						barlength = barlength > 1 ? 1 : barlength;

						ScoreBar.transform.localScale = new Vector3(barlength, 1, 1);

					    int RankTemp = ShLib.CheckRank(HaiKazu, ScoreTotal);
						for (int i = 0; i < ScoreStars.Length; ++i) {
							GameObject go = ScoreStars[i];
							// Each star up to the new rank animates once, while it is still at its
							// resting scale of 0.2.
							if ( i <= RankTemp - 1) {
					            if (ScoreStars[i].transform.localScale.x == 0.2f && ScoreTotal != 0) {

									TweenScale ts = TweenScale.Begin(ScoreStars[i], 0.8f, new Vector3(0.6f, 0.6f, 1f));
									ts.animationCurve = StarAnimation;
					            }
					        }
					    }
					}
					// Pushed even when the score is 0, so the four stacks stay aligned.
					getScoreHistory.Push(haiScore);

					// CheckStatus runs after scoring, so the final pair's points count in the
					// clear result.
					CheckStatus();
					
					ShowGettableHais();
				
					return true;
				} else {

					// Mismatch: the old tile is deselected and the tapped one becomes the
					// selection.
					obj1.SetSelect(false);
					
					ShowGettableHais();
					
					hai.SetSelect(true);
					
					selectedHaiObject = hai;
					selectedHaiObject.SelectScalAnimation(targetPanel, true);
					
					seManager.PlayOneShot(selectHaiSnd);
					return false;
				}
			}
			return true;
		}

		//+得点箱作成
		private void ArrivalScore(GameObject[] parents,int score)
		{
			// One floating score object is made per removed tile at its world position, parented
			// under haiRoot at scale 1.
			GameObject go = Resources.Load("Prefabs/Effect/MainGame/ArrivalScore") as GameObject;

			foreach (GameObject obj in parents) 
			{
				GameObject getScoreObj = (GameObject)UnityEngine.Object.Instantiate(go, obj.transform.position, Quaternion.identity);
		
				getScoreObj.transform.parent = haiRoot.transform;
				getScoreObj.transform.localScale = new Vector3(1,1,1);
				ArrivalScore a = getScoreObj.GetComponent<ArrivalScore> ();

				a.Score = score;
			}
		}

		// 牌が選べなくなったときの処理
		public void ClearHint(HaiObject gettable) {

			// Counts tiles that are hinted, still alive and of the removed pair's type. Example: a
			// hint marked three tiles, two were removed and are no longer alive, one remains, so
			// every hint flag is cleared because a lone tile cannot pair.
			int pairedCount = 0;
			// hintを発生させている牌を数える
			foreach (HaiDisplayObject targetObject in hdoList) {
				if ( targetObject.isHint &&
				     targetObject.haiObject.isAlive &&
				     targetObject.haiObject.type.ID == gettable.type.ID
				) {
					pairedCount++;
				}
			}

			//hintを発生させている牌が残り一つだった時=操作できる牌がなくなってしまう状態の時
			if (pairedCount == 1) {
				foreach (HaiDisplayObject targetObject in hdoList) {
					if (targetObject.isHint) {
						//ヒント効果を剥がすだけで良くなった
						targetObject.isHint =false;
					}
				}
			}
		}
		
		/// <summary>
		/// Tap outside the tiles: drops the selection, refreshes the gettable marks and plays the
		/// manual touch effect.
		/// </summary>
		public void OutSideClick() {
			// 牌選択状態ならば解除する
			if (selectedHaiObject != null) {
				ResetSelectHai();
			}
			// 単にヒントを再表示する
			ShowGettableHais();

			PlayTouchEffect();
		}

		private void ResetSelectHai ()
		{
			selectedHaiObject.SetSelect(false);
			selectedHaiObject = null;
		}

		private void OnClickOutSideArray() {
			// 単にヒントを再表示する
			ShowGettableHais();

			PlayTouchEffect();
		}

		/// <summary>
		/// Plays only in manual mode, which Start sets, and only when the manager allows it.
		/// </summary>
		private void PlayTouchEffect() {
			TouchEffectManager touchEffectManager = commonManager.TouchEffectManager;
			if (!touchEffectManager.IsManual) {
				return;
			}
			if (!touchEffectManager.CanPlayed()) {
				return;
			}
			touchEffectManager.PlayEffect();
		}
		
		/// <summary>
		/// Calls Respone on every tile at scale 1 with no selection or hint, then lets the library
		/// recompute which tiles are free.
		/// </summary>
		private void AllActivate ()
		{
			hdoList.ForEach ((x) => {
				x.SetSelect (false);
				x.Respone();
				x.transform.localScale = new Vector3 (1f, 1f, 1f);
				x.isHint = false;
			});
			
			sm.updateSelectable ();
		}

		
		// Hailibを利用して新規マッチを作成し、牌配置を作る
		private void LoadNewMat (TextAsset ta, float set2_rate, int stack_num, bool easy)
		{
			// 読み込み
			sm.loadDatFile (ta.bytes);
			
			// 盤面生成
			bool success = false;
			// Up to 300 attempts at matMake; each failure is logged and tried again, and i ends at
			// 300 when all attempts fail.
			int i;
			for (i = 0; i < 300; ++i) {
				success = sm.matMake (set2_rate, stack_num, easy);
				if(success) {
					Debug.Log ("Success : " + i + " Stack : " + sm.StakingNum);
					break;
				} else {
					Debug.Log ("Failed : " + sm.errorMessage);
					continue;
				}
			}
			
			// 盤面生成が失敗したケース
			if (!success) {
				// Final fallback, run once: the stage's own RandomNum seed with its Set24Rate and
				// StackingCount.
				sm.SetRandomSeed(stageData.RandomNum);
				success = sm.matMake(stageData.Set24Rate, stageData.StackingCount, easy);
				FlurryWrapper.LogEvent(string.Format("FinalLimit:{0}", stageData.StageNum));
			}

			// Old tile objects are destroyed and new ones built from sm.haiList only on success;
			// each new tile is wired to OnSelectHai and hidden. On failure the old tiles stay.
			if (success) {
				hdoList.ForEach ((obj) => {
					GameObject.Destroy(obj.gameObject);
				});
				hdoList.Clear();
				
				hdoList.AddRange(HaiDisplayObject.MatViewMake(targetPanel, sm.haiList.ToArray(), haiAtlas));
				hdoList.ForEach((obj)=>{
					obj.onPress = OnSelectHai;
					obj.alpha = 0;
				});
			} else {
				Debug.LogError("MatMake Failed");
			}

			Debug.Log(string.Format("loadDatFile:{0}\n retry:{1}\n set2rate:{2}\n stacknum:{3}\n", ta.name, i, set2_rate, stack_num ));
		}

		// 牌挙動後のゲーム側のチェック
		private void CheckStatus() {
			// No living tiles: the round stops and the clear flow begins.
			if (sm.getAliveHaiCount() <= 0) {
				isRoundStarted = false;
				ShowStageClearWindow();
				return;
			}

			// Deadlock rule on the selectable list: fewer than two tiles, or no two tiles sharing
			// a type ID. Example: IDs 3, 5, 3 give a set of 2 for three tiles, so a pair exists;
			// IDs 3, 5, 7 give 3 for three tiles, which is a deadlock.
			ShanghaiLib.HaiObject[] array = sm.getSelectableHaiList(true);

			bool isDeadlocked = false;
			if (array.Length <= 1) {
				isDeadlocked = true;
			} else {
				HashSet<uint> s = new HashSet<uint>();
				foreach (HaiObject h in array) {
					s.Add(h.type.ID);
				}
				if (s.Count >= array.Length) {
					isDeadlocked = true;
				}
			}

			if (isDeadlocked) {
				StartCoroutine(DelayStageRetry());
				return;
			}
		}

		/// <summary>
		/// Blocks touches and tile selection, fades the overlay to half alpha over 0.9 s, waits,
		/// then opens the retry window and lifts the block.
		/// </summary>
		private IEnumerator DelayStageRetry() {
			EnableTouchBlocker(true);
			isHaiSelectable = false;
			GameOverFadeOut.alpha = 0;
			GameOverFadeOut.gameObject.SetActive(true);
			TweenAlpha.Begin(GameOverFadeOut.gameObject, 0.9f, 0.5f);
			yield return new WaitForSeconds(DELAY_TO_FADE_OUT_TIME);
			ShowStageRetryWindow();
			EnableTouchBlocker(false);
		}
		//ゲームループ内
		private void ShowGettableHais() {
				

			// Gettable marks apply only in the MOUSE area, up to stage
			// EXTRA_MOUSE_AREA_STAGE_COUNT; elsewhere isDontGet is left unchanged.
			DataManager dataManager = UserDataUtil.GetDataManager();
			if (dataManager.CurrentArea != SELECTED_AREA.MOUSE || stageData.StageNum > Consts.EXTRA_MOUSE_AREA_STAGE_COUNT) {
				return;
			}

			// Every tile is marked first, then the library's gettable tiles are unmarked, matched
			// by object reference.
			hdoList.ForEach((obj) => {
				obj.isDontGet = true;
			});
			ShanghaiLib.HaiObject[] haiObjArray = sm.getGettbleHaiList();
			foreach (HaiObject haiObj in haiObjArray) {
				hdoList.ForEach((obj) => {
					if (obj.haiObject == haiObj) {
						obj.isDontGet = false;
					}
				});
			}
		}

        /// <summary>
        /// Costs 1 piece; the hint is shown only after the server confirms the payment.
        /// </summary>
        public void UseCrystalPieceHint() {
            SendCrystalPiecePayment(1, () => {
            	_UpdateHintState();
            });
        }

        /// <summary>
        /// Costs 8 pieces. Lowering undoNum frees one undo, and UndoLastMinuteGetHaiBGM then
        /// restores the music and performs the undo.
        /// </summary>
        public void UseCrystalPieceUndo() {
            SendCrystalPiecePayment(8, () => {
                undoNum--;
            	UndoLastMinuteGetHaiBGM();
            });
        }

        /// <summary>
        /// Costs 30 pieces. The retry added here is taken again by RetryStage inside RetrySame, so
        /// the count ends unchanged.
        /// </summary>
        public void UseCrystalPieceRetry() {
            SendCrystalPiecePayment(30, () => {
                UpdateButtonLabel();
                AddStageRetryCount(1);
                RetrySame();
            });
        }

        /// <summary>
        /// Does nothing in infinite mode; otherwise it blocks touches and opens the unlimited-item
        /// popup, refreshing the labels when the popup closes.
        /// </summary>
        private void OnClickBuyItemButton() {
			SelectMenu = MainGameMenu.ButtonType.Unlock;

			if (IsInfiniteStageRetryCount()) {
				return;
			}

			EnableTouchBlocker(true);
			UnlimitedItemPopup popup = PopupUtil.CreatePopup<UnlimitedItemPopup>();
			popup.OnLeftButtonCloseFinish = () => {
                UpdateButtonLabel();
			};
		}

		/// <summary>
		/// Hint entry point. Without pieces, a finite round with every hint used does nothing. With
		/// pieces and hints used up, asking for a pair other than the one in hint costs one piece,
		/// unless hint is still −2 and the pair equals the last free hint. Every other case shows
		/// the hint for free.
		/// </summary>
		private void UpdateHintState() {
			SelectMenu = MainGameMenu.ButtonType.Hint;

			if (UsePiece) {
				bool isHeart = !IsInfiniteStageRetryCount() && hintList.Count >= maxHintNum;
				HaiObject[] gettables = sm.getGettbleHaiList();
				// Sorting by ascending pairID makes gettables[0] the same pair that
				// _UpdateHintState will show.
				Array.Sort(gettables, (x, y) => x.pairID - y.pairID);

				if (isHeart && gettables [0].pairID != hint) {
					bool isOverlap = hint == HINT_RESET_COUNT && gettables[0].pairID == hintList[hintList.Count - 1];
					if (!isOverlap) {
						// With the confirmation popup turned off in prefs, a piece is spent
						// directly if at least one is held, and otherwise the shortage popup
						// opens. With confirmation on, the use popup asks first.
						bool isDisablePopup = PlayerPrefsManager.IsDisableUseCrystalPiecePopup();
						if (isDisablePopup) {
							ShanghaiStatus status = UserDataUtil.GetShanghaiStatus();
							if (status.CrystalPieceCnt >= 1) {
								UseCrystalPieceHint();
							} else {
								OpenShortageCrystalPiecePopup(MainGameMenu.ButtonType.Hint);
							}
						} else {
							OpenUseCrystalPiecePopup(MainGameMenu.ButtonType.Hint);
						}
						return;
					}
				}
			} else {
				if (!IsInfiniteStageRetryCount ()) {
					if (hintList.Count >= maxHintNum) {
						return;
					}
				}
			}

			_UpdateHintState();
		}

		//最後の一つだけ取る処理
		public void UndoLastMinuteGetHai() {
			// Undo entry point. With pieces, a non-empty buffer and no undos left, it routes to a
			// purchase and returns.
			SelectMenu = MainGameMenu.ButtonType.Undo;

			if (UsePiece && undoBuffer.Count > 0 && UndoCount <= 0) {
				bool isDisablePopup = PlayerPrefsManager.IsDisableUseCrystalPiecePopup ();
				if (isDisablePopup) {
					ShanghaiStatus status = UserDataUtil.GetShanghaiStatus ();
					if (status.CrystalPieceCnt >= 8) {
						UseCrystalPieceUndo ();
					} else {
						OpenShortageCrystalPiecePopup (MainGameMenu.ButtonType.Undo);
					}
				} else {
					OpenUseCrystalPiecePopup (MainGameMenu.ButtonType.Undo);
				}
				return;
			}

			// An undo needs a removed pair and undoNum below the limit; infinite mode never raises
			// undoNum.
			if (undoBuffer.Count > 0 && undoNum < maxUndoNum) {
				// 選択中の牌がある場合は、Offの状態にする
				if (selectedHaiObject != null) {
					ResetSelectHai();
				}
				// Hides the game-over overlay that DelayStageRetry shows.
				GameOverFadeOut.gameObject.SetActive(false);
				
				HaiDisplayObjectPair pair = undoBuffer.Pop();
				pair.hai1.Respone();
				pair.hai2.Respone();
				
				sm.updateSelectable();
				if (!IsInfiniteStageRetryCount()) {
					undoNum++;
				}
				UpdateButtonLabel();
				
				hdoList.ForEach((obj) => {
					obj.isHint = false;
				});

				SEManager seManager = commonManager.GetOptionManager<SEManager>();
				seManager.PlayOneShot(selectHaiSnd);

				// The score drops by the pair's recorded points. The combo is not restored and
				// restarts at 1, while the category and last type come back from their stacks.
				if (getScoreHistory.Count > 0) {
					int score = getScoreHistory.Pop();
					UpdateCurrentScore(ScoreTotal - score);
				}
				
				ScoreHaiCount--;
				ScoreHaiCombo = 1;
				ScoreCategory = prevCategory.Pop();
				ScoreHaiType = prevScoreHaiType.Pop();

				// 操作エラー牌の可能性もあるので表示し直す
				ShowGettableHais();
				// hint becomes −1 rather than the −2 sentinel, which turns off the free repeat in
				// UpdateHintState after an undo.
				hint = -1;
			}

			IsDeadlocked = false;
		}

		/// <summary>
		/// With no retry left: with pieces, it confirms and then pays or opens the shortage popup;
		/// without pieces, the unlimited-item popup opens and the retry popup follows when it
		/// closes.
		/// </summary>
		private void OnClickRetryButton() {
			SelectMenu = MainGameMenu.ButtonType.Retry;

			if (!IsSufficientStageRetryCount(1)) {
				if (UsePiece) {
					bool isDisablePopup = PlayerPrefsManager.IsDisableUseCrystalPiecePopup();
					if (isDisablePopup) {
						ShanghaiStatus status = UserDataUtil.GetShanghaiStatus();
						if (status.CrystalPieceCnt >= Consts.NEED_RETRY_CRYSTAL_PIECE) {
							OpenRetryUseCrystalPiecePopup();
						} else {
							OpenShortageCrystalPiecePopup(MainGameMenu.ButtonType.Retry);
						}
					} else {
						OpenUseCrystalPiecePopup(MainGameMenu.ButtonType.Retry);
					}
				} else {
					UnlimitedItemPopup popup = PopupUtil.CreatePopup<UnlimitedItemPopup>();
					popup.OnLeftButtonCloseFinish = () => {
						UpdateButtonLabel();
						OpenRetryPopup();
					};
				}
				return;
			}

			OpenRetryPopup();
		}

		/// <summary>
		/// Black-hole value 2 opens its own menu window, kept in stageUI; otherwise the give-up
		/// popup receives the current boss board count.
		/// </summary>
		private void OnClickExitButton() {
			// ブラックホールポップンは特別処理
			if(commonManager.bhManager.BlackHole == 2) {
				stageUI = ObnedorTools.CreateFromResourcePrefabInParent<StageBHMenuWindow>("Prefabs/UI/StageBHMenuWindow", commonManager.popupRoot.gameObject);
			} else {
				OpenStopGameMainPopup();
			}
		}

		private void OpenRetryPopup() {
			EnableTouchBlocker(true);
			PopupUtil.CreatePopup<RetryPopup>();
		}

		private void OpenRetryUseCrystalPiecePopup() {
			EnableTouchBlocker(true);
			RetryPopup popup = PopupUtil.CreatePopup<RetryPopup>();
			popup.OnLeftButtonCloseFinish = () => {
				UseCrystalPieceRetry();
			};
		}

		/// <summary>
		/// The IsDeadlocked flag stays set until a hint, an undo or a retry clears it.
		/// </summary>
		private void OpenDeadlockPopup() {
			DeadlockPopup popup = PopupUtil.CreatePopup<DeadlockPopup>();
			IsDeadlocked = true;
		}

		/// <summary>
		/// Passes the number of boss boards, the area and the stage number to the popup before
		/// Init.
		/// </summary>
		private void OpenDescriptionBossBattlePopup () {
			ShanghaiStatus status = UserDataUtil.GetShanghaiStatus();
			DescriptionBossBattlePopup popup = PopupUtil.CreatePopup<DescriptionBossBattlePopup>();
			popup.QuestionCount = BossDataColumn.Count;
			popup.Area = status.CurrentArea;
			popup.StageIndex = stageData.StageNum;
			popup.Init();
		}

		private void OpenUseCrystalPiecePopup(MainGameMenu.ButtonType type) {
			EnableTouchBlocker(true);
			UseCrystalPiecePopup popup = PopupUtil.CreatePopup<UseCrystalPiecePopup>();
			popup.ButtonType = type;
		}

		/// <summary>
		/// After the follow-up popup closes, the purchase for the same button is attempted again.
		/// </summary>
		private void OpenShortageCrystalPiecePopup(MainGameMenu.ButtonType type) {
			EnableTouchBlocker(true);
			ShortageCrystalPiecePopup popup = PopupUtil.CreatePopup<ShortageCrystalPiecePopup>();
			popup.OnNextPopupCloseFinish = () => {
				switch(type) {
				case MainGameMenu.ButtonType.Hint:
					UseCrystalPieceHint();
					break;
				case MainGameMenu.ButtonType.Undo:
					UseCrystalPieceUndo();
					break;
				case MainGameMenu.ButtonType.Retry:
					UseCrystalPieceRetry();
					break;
				}
			};
		}

        private void OpenNormalStageClearPopup() {
			NormalStageClearPopup popup = PopupUtil.CreatePopup<NormalStageClearPopup>();
			popup.GameScore (clearResult, stageData);
        }

		private void OpenStopGameMainPopup() {
			GiveUpPopup popup = PopupUtil.CreatePopup<GiveUpPopup>();
			popup.CurrentBossStageCount = BossStageCnt;
		}

		/// <summary>
		/// Sets the total and its label only; the bar and stars are left as they are.
		/// </summary>
		private void UpdateCurrentScore(int score) {
			ScoreTotal = score;
			ScoreLabel.text = score.ToString();
		}

		public void EnableTouchBlocker(bool isEnabled) {
			touchBlocker.SetActive(isEnabled);
		}

		public void RetrySame() {
            RetryStage();
            TimeReplay();
			//NewStageではなく同じステージ。Undo,hintがリセットされるぐらい
		}

		/// <summary>
		/// Shows a hint: clears every hint mark, takes the gettable tile with the lowest pairID,
		/// and marks every gettable tile that shares its type ID.
		/// </summary>
		private void _UpdateHintState() {

			Debug.Log("hintList.Count = " + hintList.Count +"   maxHintNum  = "+maxHintNum);

			hdoList.ForEach((obj) => {
				obj.isHint = false;
			});

			HaiObject[] gettables = sm.getGettbleHaiList ();
			Array.Sort (gettables, (x, y) => x.pairID - y.pairID);

			// Where is evaluated lazily, but the sort above is done in place beforehand, so
			// gettables[0] is already fixed.
			var gettable = gettables.Where(hai => hai.type.ID == gettables[0].type.ID);

			// With pieces and hints used up, a paid hint is recorded in hint rather than in
			// hintList, so HintCount does not change. Otherwise a new pair is appended, and
			// repeating the last pair adds nothing.
			if (UsePiece) {
				if (hintList.Count >= maxHintNum) {
					if (gettables [0].pairID != hint) {
						hint = gettables [0].pairID;
					}
				} else {
					if (hintList.Count <= 0 || gettables [0].pairID != hintList [hintList.Count - 1]) {
						hintList.Add (gettables [0].pairID);
					}
				}
			} else {
				if (hintList.Count <= 0 || gettables [0].pairID != hintList [hintList.Count - 1]) {
					hintList.Add (gettables [0].pairID);
				}
			}


			// temp copies the loop variable before the lambda captures it.
			foreach (HaiObject g in gettable) {
				HaiObject temp = g;
				hdoList.ForEach ((obj) => {
					if (temp == obj.haiObject) {
						obj.isHint = true;
					}
				});
				
			}

			SEManager seManager = commonManager.GetOptionManager<SEManager>();
			seManager.PlayOneShot(selectHaiSnd);

			UpdateButtonLabel();

			IsDeadlocked = false;
		}

		/// <summary>
		/// Black-hole value 4, set when the retry window opened, goes back to 2. The game track
		/// restarts and tiles become selectable again before the undo runs.
		/// </summary>
		public void UndoLastMinuteGetHaiBGM() {
			if (stageData != null) {
				if(commonManager.bhManager.BlackHole == 4) {
					commonManager.bhManager.BlackHole = 2;
				}
				BGMManager bgmManager = commonManager.GetOptionManager<BGMManager>();
				if (commonManager.bhManager.BlackHole == 2) {
					bgmManager.StartBGM(BGMManager.BGMType.Game_hard, true, true);
				} else {
					if (stageData.isRankUp == true && stageData.isCleared == false) {
						bgmManager.StartBGM(BGMManager.BGMType.Game_hard, true, true);
					} else {
						bgmManager.StartBGM(BGMManager.BGMType.Game_noarml, true, true);
					}
				}

				isHaiSelectable = true;
			}
			UndoLastMinuteGetHai();
		}

		/// <summary>
		/// In infinite mode every call zeroes the undo counter, rewrites the infinite count and
		/// disables the unlock button.
		/// </summary>
		public void UpdateButtonLabel() {
			if (IsInfiniteStageRetryCount()) {
				undoNum = 0;
				this.StageRetryCnt = INFINITE_STAGE_RETRY_COUNT;
				DisableUnlockButton();
			}
			hintButtonLabel.text = string.Format("{0}", HintCount);
			undoButtonLabel.text = string.Format("{0}", UndoCount);
			retryButtonLabel.text = string.Format("{0}", StageRetryCnt);
			// The menu is told, for each count, whether it has reached zero.
			if (UsePiece) {
				menu.VisibleHintButtonCountDisplay(HintCount == 0);
				menu.VisibleUndoButtonCountDisplay(UndoCount == 0);
				menu.VisibleRetryButtonCountDisplay(StageRetryCnt == 0);
			}
		}

		private void DisableUnlockButton() {
			unlockButtonSprite.color = Consts.DISABLE_BUTTON_COLOR;
			unlockButtonSprite.collider.enabled = false;

		}

		/// <summary>
		/// First boss transition: BgRect fades in over 2 s, the GameBg3d object is destroyed, the
		/// next board's data replaces stageData, and LoadModelBG runs again for the new background
		/// before BgRect fades out.
		/// </summary>
		private IEnumerator BossStageChange() {

			EnableTouchBlocker(true);
			float fadeSpeed = 2f;
			TweenAlpha.Begin(BgRect.gameObject, fadeSpeed, 1f);
			
			yield return new WaitForSeconds(fadeSpeed + 0.05f);

			GameObject goDes = GameObject.Find("GameBg3d") as GameObject;
			NGUITools.Destroy (goDes);

			stageData = null;
			// BossStageCnt is one-based, so it indexes the next board; for example, after board 1
			// of 3, index 1 is loaded and the count becomes 2.
			stageData = BossDataColumn[BossStageCnt].Clone() as StageDataColumn;
			BossStageCnt++;
			
			// Makes the RoundStart inside NewStage keep hint and undo usage.
			isBossBattle = true;
			yield return StartCoroutine (LoadModelBG());
			
			BgRect.alpha = 1;
			TweenAlpha.Begin(BgRect.gameObject, fadeSpeed, 0f);
			yield return new WaitForSeconds(fadeSpeed + 0.05f);
			BgRect.gameObject.SetActive(false);

			// Board 2 plays boss animation index 0.
			BossAnimation.GotoPlayAt(BossStageCnt-2);
			yield return new WaitForSeconds(0.95f);
			NewStage();
			DrawRankUpLabel.text = string.Format ("{0}/{1}", BossStageCnt, BossDataColumn.Count);
			if (BossDataColumn.Count == BossStageCnt) {
				ScoreActivity.SetActive(true);
			}
			EnableTouchBlocker(false);
			yield return null;
		}

		/// <summary>
		/// Later boss transitions keep the background; they only swap the data, play the next boss
		/// animation and start a new board.
		/// </summary>
		private IEnumerator SimpleBossStageChange() {
			isBossBattle = true;
			
			stageData = null;
			
			stageData = BossDataColumn[BossStageCnt].Clone() as StageDataColumn;
			BossStageCnt++;
			
			BossAnimation.GotoPlayAt(BossStageCnt-2);
			yield return new WaitForSeconds(0.95f);
			NewStage();
			DrawRankUpLabel.text = string.Format ("{0}/{1}", BossStageCnt, BossDataColumn.Count);
			if (BossDataColumn.Count == BossStageCnt) {
				ScoreActivity.SetActive(true);
			}
			
		}
		
		/// <summary>
		/// Boss stage with boards left: the tiles are killed and the next board starts, with no
		/// result or save. Last boss board: the full boss animation plays and the clear flow
		/// continues.
		/// </summary>
		private void ShowStageClearWindow() {
			
			if (stageData.Mode == 2) {//ボス戦か否か
				if (BossDataColumn.Count > BossStageCnt) { 
					// 残っている相手がいたら
					hdoList.ForEach((obj) => {
						obj.Kill(false);
					});
					if (this.BossStageCnt == 1) {
						 StartCoroutine(BossStageChange());
					} else {
						 StartCoroutine(SimpleBossStageChange());
					}
					return;
					
				} else {
					hdoList.ForEach((obj) => {
						obj.Kill(false);
					});
					BossAnimation.GotoPlayAll();
				}
				
			}
			
			// スコア情報
			bool isNewRecord = false;
			int lastScore = stageData.bestScore;
		    if (stageData != null) {
		        // A new record needs a score above the stored best.
		        if (ScoreTotal > lastScore) {
		            isNewRecord = true;
		        }
		    } else {
		        isNewRecord = true;
		    }
		
			// 時間停止
			roundTimer.TimerStop(true);
			
			int cleard_rank = stageData.ClearedRank;
			// The recorded score is at least 1.
			ScoreTotal = Mathf.Max(ScoreTotal, 1);
			stageData.ClearedRank = ShLib.CheckRank( HaiKazu ,ScoreTotal);
			
			// チュートリアル中はずっとSSランク
			bool isPlayedTutorial = PlayerPrefsManager.IsFinishTutorial(PlayerPrefsManager.TutorialType.Finish);
			// While the Finish tutorial flag is unset, the rank is fixed at 3.
			if (!isPlayedTutorial) {
				stageData.ClearedRank = 3;
			}

			clearResult = new ClearResultData(isNewRecord, ScoreTotal, lastScore,
			                                  (STAGE_RANK)cleard_rank, (STAGE_RANK)stageData.ClearedRank);

			ShanghaiStatus status = UserDataUtil.GetShanghaiStatus();
			// Crystal pieces from the result are added to the cached status.
			status.CrystalPieceCnt += clearResult.CrystalPieceCount;

			// 経験値加算処理
			if (cleard_rank < stageData.ClearedRank) {
				// Experience is awarded only when the rank improves on the previous one.
				dataManager.ShStatus.LevelPoint += clearResult.GetExperience;
			}
						
			// Only normal stages open the clear popup here.
			if (stageData.Mode != 2) {//ボス戦か否か
				OpenNormalStageClearPopup();
			}
			
			if (stageData.isCleared == true) {
				// 次のステージへGOボタン処理で利用する
				commonManager.nextSceneParm.Add(NextSceneParamKey.ClearedStageData, stageData);
			}
			// Flags the current stage as cleared when it is the one being played, then writes the
			// score and best rank.
			if (dataManager.CurrentStage == stageData.StageNum) {
				CommonManager commonManager = CommonManager.GetInstance ();
				commonManager.IsCurrentStageCleared = true;
			}
			Debug.Log("stageData.StageNum = " + stageData.StageNum +" ClearedRank =  " + clearResult.BestRank);
			dataManager.WriteStageClear(stageData.StageNum, ScoreTotal, (int)clearResult.BestRank);
			
			// 再生中の曲を終了
			BGMManager bgmManager = commonManager.GetOptionManager<BGMManager>();
			// The clear jingle replaces the game music and does not loop.
			bgmManager.StopBGM(false);
			// ステージクリアSEの再生
			bgmManager.StartBGM(BGMManager.BGMType.ClearStage, false, false);
		}

		// バグ対応 ステージクリアの状態更新が間に合わない
		public void GotoStageSelect() {
			// Leaves for stage select and marks the play-stage tutorial finished, which Start
			// reads to decide on infinite retries.
			SceneChange("StageSelectVer2", true, null);
			// クリア音の終了時に呼ぶ
			PlayerPrefsManager.SetFinishTutorial(PlayerPrefsManager.TutorialType.PlayStage, true);

		}

		private void setAcPare() {
			BossStageClearPopup popup = PopupUtil.CreatePopup<BossStageClearPopup>();
			popup.GameScore(clearResult, stageData);
		}
		
		// ステージ失敗したら出現するウィンドウ設定(シーン遷移とタップ動作)
		private void ShowStageRetryWindow() {
			// On deadlock, black-hole value 2 opens its own retry window, with undo allowed while
			// undoNum is below the limit, and is then set to 4; otherwise the deadlock popup
			// opens. In both cases the timer stops and the deadlock track plays.
			isGameOver = true;

			// ブラックホールポップンは特別処理
			if(commonManager.bhManager.BlackHole == 2) {
				stageUI = ObnedorTools.CreateFromResourcePrefabInParent<StageBHMenuWindow>("Prefabs/UI/StageBHRetryWindow", commonManager.popupRoot.gameObject);
			
				stageUI.setUndo(undoNum < maxUndoNum ? true : false);

				FlurryWrapper.LogEvent(string.Format("BlackHole_Tedumari:StageNo{0}", stageData.StageNum));
			} else {
				OpenDeadlockPopup();
			}

			roundTimer.TimerStop(true);

			BGMManager bgmManager = commonManager.GetOptionManager<BGMManager>();
			bgmManager.StopBGM(false);
			bgmManager.StartBGM(BGMManager.BGMType.Tezumari, false, false);
			if(commonManager.bhManager.BlackHole == 2) {
				commonManager.bhManager.BlackHole = 4;
			}
			Debug.Log("soundBGM2 = " + commonManager.bhManager.BlackHole);
			FlurryWrapper.LogEvent(string.Format("Tedumari:StageNo{0}", stageData.StageNum));
		}

		/// <summary>
		/// Paired with ReView: ReView hides the overlay and shows HidenCollider, and tapping that
		/// collider restores the overlay and reopens the retry window or the deadlock popup.
		/// </summary>
		private void TapHidenCollider() {

			GameOverFadeOut.gameObject.SetActive(true);
			HidenCollider.SetActive(false);
			
			if(commonManager.bhManager.BlackHole == 4 || commonManager.bhManager.BlackHole == 2) {

				stageUI = ObnedorTools.CreateFromResourcePrefabInParent<StageBHMenuWindow>("Prefabs/UI/StageBHRetryWindow", commonManager.popupRoot.gameObject);

			
				stageUI.setUndo(undoNum < maxUndoNum ? true : false);
			} else {

				OpenDeadlockPopup();
			}

		}
		
		//時間停止
		private void TimeStop() {
			roundTimer.TimerStop(true);
		}
		
		//時間を再始動
		public void TimeReplay() {
			roundTimer.TimerReStart();
		}
		
		public void ReView() {
			GameOverFadeOut.gameObject.SetActive(false);
			HidenCollider.SetActive(true);
		}
		
		/// <summary>
		/// Spends one retry (none in infinite mode), returns black-hole value 4 to 2, and restarts
		/// the same layout with the timer resumed. It then resets the score, the bar and the stars
		/// to their starting state.
		/// </summary>
		public void RetryStage() {
            AddStageRetryCount(-1);
			GameOverFadeOut.gameObject.SetActive(false);
			if (commonManager.bhManager.BlackHole == 4) {
				commonManager.bhManager.BlackHole = 2;
			}
			RoundStart(false);
			StartCoroutine(ShowHaiView(false));

			if (stageData != null) {
				BGMManager bgmManager = commonManager.GetOptionManager<BGMManager>();
				if (commonManager.bhManager.BlackHole == 2) {
					bgmManager.StartBGM(BGMManager.BGMType.Game_hard, true, true);
				} else {
					if (stageData.isRankUp == true && stageData.isCleared == false) {
						bgmManager.StartBGM(BGMManager.BGMType.Game_hard, true, true);
					} else {
						bgmManager.StartBGM(BGMManager.BGMType.Game_noarml, true, true);
					}
				}
			}

			UpdateButtonLabel();
			UpdateCurrentScore(0);
			getScoreHistory.Clear();
			ScoreHaiCount = 0;
			ScoreHaiCombo = 1;
			ScoreCategory = 0;
			prevCategory.Clear();
			ScoreHaiType = 0;
			prevScoreHaiType.Clear();
			ScoreBar.transform.localScale = new Vector3(0,1, 1);

			foreach (GameObject go in ScoreStars) {
				// 0.2 is the resting star scale that the star animations check for.
				go.transform.localScale = new Vector3(0.2f, 0.2f, 1f);
			}

			IsDeadlocked = false;
		}

		/// <summary>
		/// Starts a newly generated board with the fade-in and sets the skip flag again; the boss
		/// transitions call it.
		/// </summary>
		private void NewStage() {
			if (commonManager.bhManager.BlackHole == 4) {
				commonManager.bhManager.BlackHole = 2;
			}
			isStartSkip = true;
			StartCollider.SetActive(true);
			RoundStart(true);
			StartCoroutine(ShowHaiView(true));

			if (stageData != null) {
				BGMManager bgmManager = commonManager.GetOptionManager<BGMManager>();
				if (commonManager.bhManager.BlackHole == 2) {
					bgmManager.StartBGM(BGMManager.BGMType.Game_hard, true, true);
				} else {
					if (stageData.isRankUp == true && stageData.isCleared == false) {
						bgmManager.StartBGM(BGMManager.BGMType.Game_hard, true, true);
					} else {
						bgmManager.StartBGM(BGMManager.BGMType.Game_noarml, true, true);
					}
				}
			}
			Debug.Log("NewStage");
		}

        /// <summary>
        /// Saves only when the app pauses, not when it resumes.
        /// </summary>
        private void OnApplicationPause(bool pause) {
            if (pause) {
                SaveContinuData();
            }
        }
		
		private void OnDestroy() {
		}

        //中断保存処理
        private void SaveContinuData() {

            // Only a running round is saved; otherwise any saved round is cleared before the save
            // file is written.
            if (isRoundStarted == true) {
                Dictionary<string, object> continueDictionary = new Dictionary<string, object>();
                continueDictionary.Add("stage_num", stageData.StageNum);

				continueDictionary.Add("random_seed", SaveRandSeed);
                continueDictionary.Add("timer", roundTimer.timeCount);

				continueDictionary.Add("undo_num", undoNum);
				continueDictionary.Add("hintList", hintList);
				continueDictionary.Add("hint", hint);

                continueDictionary.Add("mode", stageData.Mode);

                continueDictionary.Add("score", ScoreTotal);
				// hai_combo holds ScoreHaiCount and is read back into the same field.
				continueDictionary.Add("hai_combo", ScoreHaiCount);

                continueDictionary.Add("boss_stage_count", BossStageCnt);

                continueDictionary.Add("retry_num", StageRetryCnt);

                continueDictionary.Add("purchased", this.purchased);
				continueDictionary.Add("usepiece", this.UsePiece);

                List<List<int>> undoList = new List<List<int>>();
                // A Stack enumerates from the top, so undoList holds the latest pair first;
                // ContinueFromData reverses it.
                foreach (HaiDisplayObjectPair pair in undoBuffer) {
                    List<int> list = new List<int>();
                    list.Add(pair.hai1.haiObject.id);
                    list.Add(pair.hai2.haiObject.id);
                    undoList.Add(list);
                }
                continueDictionary.Add("undoList", undoList);
				
                string csv = string.Empty;
				// Reverse yields the oldest entry first. For example, pushes of 10 then 25 are
				// saved as "10,25", and pushing them back in that order puts 25 on top again.
				foreach (int i in getScoreHistory.Reverse()) {
					csv += (i + ",");
				}
				csv = csv.TrimEnd(',');
				continueDictionary.Add("get_score_history", csv);

				csv = string.Empty;
				foreach (ushort i in prevCategory.Reverse()) {
					csv += (i + ",");
				}
				csv = csv.TrimEnd(',');
				continueDictionary.Add("prev_category", csv);

				csv = string.Empty;
				foreach (uint i in prevScoreHaiType.Reverse()) {
					csv += (i + ",");
				}
				csv = csv.TrimEnd(',');
				continueDictionary.Add("prev_score_hai_type", csv);
                
				dataManager.ContinueJson = continueDictionary;
			} else {
                dataManager.ContinueJson = null;
            }

			dataManager.WriteSaveData ();
		}

		/// <summary>
		/// Same selection as in Start, returned as a new list: clones of the area prefab's entries
		/// that have the given stage number.
		/// </summary>
		private List<StageDataColumn> CreateBossStageDataList(int area, int stage) {
			List<StageDataColumn> dataList = new List<StageDataColumn>();
			StageManager stagemanager = ObnedorTools.CreateFromResourcePrefabInParent<StageManager>("Prefabs/Shanghai/BossData" + area, this.gameObject);
			StageData bossdata = GameObject.Instantiate(stagemanager.stagedata) as StageData;
			foreach (StageDataColumn data in bossdata.StageList) {
				if (data.StageNum == stage) {
					dataList.Add(data.Clone() as StageDataColumn);
				}
			}
			return dataList;
		}



	    /// <summary>
	    /// Restores a suspended round from dataManager.ContinueJson: stage data, seed, timer,
	    /// score, counts, hints and the stacks. It then rebuilds the same layout and replays the
	    /// saved removals.
	    /// </summary>
	    IEnumerator ContinueFromData () {
            Dictionary<string, object> continueJson = dataManager.ContinueJson;

            int lastStageNumber = ObnedorTools.ToInt(continueJson["stage_num"]);
			if (continueJson.ContainsKey("boss_stage_count")) {
				this.BossStageCnt = ObnedorTools.ToInt(continueJson["boss_stage_count"]);
			}

			// A boss round takes its board from the boss list at index BossStageCnt − 1.
			if (this.BossStageCnt > 0) {
				int areaIndex = StageDataUtil.GetConstellationIndex(dataManager.CurrentArea) + 1;
				List<StageDataColumn> dataList = CreateBossStageDataList(areaIndex, lastStageNumber);
				this.stageData = dataList[BossStageCnt-1].Clone() as StageDataColumn;
			} else {
				this.stageData = dataManager.StageData.StageList.Find((StageDataColumn obj) => {
					return obj.StageNum == lastStageNumber;
				});
			}
			
			// ランダムシード
			SaveRandSeed = ObnedorTools.ToInt(continueJson["random_seed"]);
			
			// タイマー
			float timer = ObnedorTools.ToFloat(continueJson["timer"]);

			// スコア
			int score = 0;
			// Keys checked with ContainsKey fall back to defaults; stage_num, random_seed, timer,
			// hintList, undoList, undo_num, purchased and usepiece are read directly.
			if (continueJson.ContainsKey ("score")) {
				score = ObnedorTools.ToInt(continueJson["score"]);
			}

			if (continueJson.ContainsKey ("hai_combo")) {
				ScoreHaiCount = ObnedorTools.ToInt(continueJson["hai_combo"]);
			}

			if (continueJson.ContainsKey ("retry_num")) {
				this.StageRetryCnt = ObnedorTools.ToInt(continueJson["retry_num"]);
			}

			// ヒントした順序
			foreach (object o in continueJson["hintList"] as List<object>) {
				hintList.Add(ObnedorTools.ToInt(o));
			}
			if (continueJson.ContainsKey("hint")) {
				hint = ObnedorTools.ToInt(continueJson["hint"]);
			}

			// モード
			if (continueJson.ContainsKey("mode")) {
				this.stageData.Mode = ObnedorTools.ToInt(continueJson["mode"]);
			}

			// 昇格戦設定
			if (stageData.Mode == 2) {
				// Boss mode forces isRankUp so that LoadModelBG takes a boss path.
				stageData.isRankUp = true;
			}

			// undo系設定取得
			List<object> undoJson = ObnedorTools.ToList<object>(continueJson["undoList"]);
			undoNum = ObnedorTools.ToInt(continueJson["undo_num"]);

			// 継続直前スコア情報
			string getScorehistory = string.Empty;
			if (continueJson.ContainsKey("get_score_history")) {
				getScorehistory = continueJson["get_score_history"].ToString();
			}
			string prevcategory = string.Empty;
			if (continueJson.ContainsKey("prev_category")) {
				prevcategory = continueJson["prev_category"].ToString();
			}
			string prevScoreHaiTypeString = string.Empty;
			if (continueJson.ContainsKey("prev_score_hai_type")) {
				prevScoreHaiTypeString = continueJson["prev_score_hai_type"].ToString();
			}

			this.purchased = ObnedorTools.ToInt(continueJson["purchased"]);
			this.UsePiece = ObnedorTools.ToBool(continueJson["usepiece"]);

			// 牌配置の作成
			CreateHaiView(SaveRandSeed);
			
			// 牌移動
			undoJson.Reverse();
			// undoJson was saved latest first. After the reverse, pairs are killed and pushed
			// oldest first, which restores the stack order.
			foreach (List<object> aPair in undoJson) {
				HaiDisplayObject firstHai = hdoList.Find(obj => obj.haiObject.id == ObnedorTools.ToInt(aPair[0]));
				HaiDisplayObject secondHai = hdoList.Find(obj => obj.haiObject.id == ObnedorTools.ToInt(aPair[1]));
				firstHai.Kill(true);
				secondHai.Kill(true);
				undoBuffer.Push(new HaiDisplayObjectPair(firstHai, secondHai));
			}
			// スコアの保持

			if (!string.IsNullOrEmpty(getScorehistory)) {
				// The split values are pushed in saved order, oldest first, so the latest ends on
				// top.
				string[] strings1 = getScorehistory.Split(',');
				foreach (string s in strings1) {
					getScoreHistory.Push(ObnedorTools.ToInt(s));
				}
			}
			if (!string.IsNullOrEmpty(prevcategory)) {
				string[] strings2 = prevcategory.Split(',');
				foreach (string s in strings2) {
					prevCategory.Push((ushort)int.Parse(s));
				}
			}
			if (!string.IsNullOrEmpty(prevScoreHaiTypeString)) {
				string[] strings3 = prevScoreHaiTypeString.Split(',');
				foreach (string s in strings3) {
					prevScoreHaiType.Push(((uint)(int.Parse(s))));
				}
			}

			// UIに表示しなきゃならない情報

			UpdateButtonLabel();
			
			// Selectability is recomputed after the replayed removals. The tiles appear at full
			// alpha without a fade, and the timer starts from the saved time.
			sm.updateSelectable ();
			StartCollider.SetActive(false);
			isHaiSelectable = true;
            roundTimer.TimerStart(timer, 0f);
			UpdateCurrentScore(score);
			// The saved data is cleared so it is used only once.
			dataManager.ContinueJson = null;
			hdoList.ForEach((obj) => {
				obj.alpha =1;
				});
			isRoundStarted = true;
			// A saved board that is already cleared or deadlocked is handled at once.
			CheckStatus ();
			if(commonManager.bhManager.BlackHole == 2) {
				this.stageData.isRankUp = false;
			}
			ShowGettableHais ();

			yield return null;
		}
		
		void Update ()
		{
			// fadeTexture loses 1 alpha per second, so it goes from 1 to 0 in about one second,
			// clamped at 0.
			if (onFadeIn) {
				if (fadeTexture.alpha > 0) {
					fadeTexture.alpha -= 1 * Time.deltaTime;
					if (fadeTexture.alpha <= 0) {
						fadeTexture.alpha = 0;
					}
				}
			}

			//エフェクトが効いている時間止まる
			if (isRoundStarted) {
				// Any child under popupRoot pauses the timer and sets isFuse on every tile; with
				// no child, the timer resumes. Each frame applies one state or the other.
				if (commonManager.popupRoot.transform.childCount > 0) {
					roundTimer.TimerStop(false);
					hdoList.ForEach (obj => obj.isFuse = true);
				} else {
					roundTimer.TimerReStart ();
					hdoList.ForEach (obj => obj.isFuse = false);
				}
			}
		}

		public void EmptyBHCount() {
		}

		public void Payment(string productID) {
		}

		/// <summary>
		/// Marks the first matching product as paid, saves, hides LimitedWord on stageUI, shows the
		/// success window and plays the unlock jingle, returning to the hard track after the given
		/// delay.
		/// </summary>
		public void UnlockFinishedSPoint(string productID) {
			Indicator.Stop();

			foreach (UnlockItemData temp in dataManager.PaymentData.list) {
				if (temp.productID == productID) {
					temp.isPaymented = true;
					break;
				}
			}
			dataManager.WriteSaveData();
			stageUI.LimitedWord.SetActive(false);
			ObnedorTools.CreateFromResourcePrefabInParent("Prefabs/UI/StageSelect/StageUnlockSuccessWindow", commonManager.popupRoot.gameObject);

			BGMManager bgmManager = commonManager.GetOptionManager<BGMManager>();
			bgmManager.StartBGM(BGMManager.BGMType.LockOpned, false, true);
			StartCoroutine(ResponeBGM(16.143f));
		}

		private IEnumerator ResponeBGM(float time) {
			yield return new WaitForSeconds(time);

			BGMManager bgmManager = commonManager.GetOptionManager<BGMManager>();
			bgmManager.StartBGM(BGMManager.BGMType.Game_hard, true, true);
		}

        /// <summary>
        /// Has no effect in infinite mode.
        /// </summary>
        public void AddStageRetryCount(int addCount) {
            if (IsInfiniteStageRetryCount()) {
                return;
            }
            this.StageRetryCnt += addCount;
        }

        // 必要なハートがあるかどうか
        public bool IsSufficientStageRetryCount(int needStageRetryCount) {
            if (IsInfiniteStageRetryCount()) {
                return true;
            }
            return this.StageRetryCnt-needStageRetryCount >= 0;
        }

        // 無限ハートかどうか
        public bool IsInfiniteStageRetryCount() {
            return StageRetryCnt == INFINITE_STAGE_RETRY_COUNT;
        }

        // 無限ハートにする
        public void OnInfiniteStageRetryCount() {
            this.StageRetryCnt = INFINITE_STAGE_RETRY_COUNT;
        }

        /// <summary>
        /// Requests a heart payment from the server. On a reply that parses, the status is updated
        /// and the deadlock popup opens; on ArgumentException the error popup is shown. The
        /// indicator stops in either case.
        /// </summary>
        private void SendHeartPayment() {
            Indicator.Show(null, null);
            ShanghaiStatus status = UserDataUtil.GetShanghaiStatus();

            Dictionary<string, object> param;

            Dictionary<string, object> optionalParam = new Dictionary<string, object>();
            optionalParam.Add("heart_payment", 1);
            param = optionalParam;

            CommunicationUtil.MainStatus((result) => {
                try {
                    MainStatus mainStatus = new MainStatus(result);
                    status.SetMainStatus(mainStatus);
                    OpenDeadlockPopup();
                }  catch (ArgumentException) {
                    PopupUtil.CommunicationError(result, false);
                }
                Indicator.Stop();
            }, CommunicationUtil.CreateParam(param));
        }

        /// <summary>
        /// Touches are blocked while the request is pending. The callback runs only after the reply
        /// parses into MainStatus; on ArgumentException the error popup offers to resend the same
        /// amount with the same callback. The block is lifted after either outcome.
        /// </summary>
        private void SendCrystalPiecePayment(int paymentCrystalPieceCnt, System.Action callback = null) {
            this.EnableTouchBlocker(true);
            Dictionary<string,object> param;

            Dictionary<string,object> dict = new Dictionary<string,object>();
            dict.Add("piece_crystal_decrease", paymentCrystalPieceCnt);
            param = dict;

            CommunicationUtil.MainStatus((result) => {
                try {
                    ShanghaiStatus status = UserDataUtil.GetShanghaiStatus();
                    MainStatus mainStatus = new MainStatus(result);
                    status.SetMainStatus(mainStatus);
                    this.UpdateCrystalPieceView();
                    if (callback != null) {
                        callback();
                    }
                } catch (ArgumentException) {
                    PopupUtil.CommunicationError(result, true, () => {
                        SendCrystalPiecePayment(paymentCrystalPieceCnt, callback);
                    });
                }
                this.EnableTouchBlocker(false);
            }, CommunicationUtil.CreateParam(param));

        }

	}
}
