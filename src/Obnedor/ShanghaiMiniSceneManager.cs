/*
 * Runs a Shanghai tile-matching mini game that keeps four tile grids at once: panel 0 holds the
 * playable grid, and panels 1 to 3 show the next grids at half scale with their colliders off.
 * Start loads the stage data and the background, then RoundStart builds the grids through
 * CreateHaiView and LoadNewMat. Each slot pairs a ShanghaiManager in shManageList with a display
 * list in MultihdoList at the same index. OnSelectHai matches two tiles of one type, scores them
 * and calls CheckStatus. When a grid is cleared or deadlocked, CheckStatus runs
 * ShowStageClearWindow, which shifts every grid down one panel and generates a new last one, while
 * hint, undo and retry counts stay limited unless stageRetryCnt holds the unlimited value.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TiTool;
using ShanghaiLib;
using Obnedor.UI;

namespace Obnedor
{
    public class ShanghaiMiniSceneManager : SceneBase
    {
        /// <summary>
        /// Seconds on the countdown shown in gameTime and passed to the timer on the first match;
        /// MiniHaiList also reuses it as the bound 30.
        /// </summary>
        private const int startTime = 30;

        [SerializeField] private int DebugStageNum = 1;
        /// <summary>
        /// Index 0 holds the playable grid and 1 to 3 hold the upcoming ones. LoadNewMat builds
        /// slot i into targetPanel[i], so the array needs at least as many entries as MultihdoList
        /// has, which is four.
        /// </summary>
        [SerializeField] private GameObject[] targetPanel;
        /// <summary>
        /// Upper limits shown on the hint, undo and retry labels; UpdateButtonLabel displays each
        /// maximum minus the amount used.
        /// </summary>
        [SerializeField] int maxHintNum = 3;
        [SerializeField] int maxUndoNum = 3;
        [SerializeField] int maxRetryNum = 3;
        [SerializeField] public UIAtlas haiAtlas;
        [SerializeField] private UIRoot root;
        [SerializeField] private UICustomFontLabel gameTime;
        [SerializeField] private UITexture TimeBar;
        [SerializeField] private GameObject Tezumari;
        [SerializeField] private UILabel RoundNum;
        [SerializeField] private UITexture BgRect;
        [SerializeField] private GameObject BossTexture;
        [SerializeField, Compact] private Vector2 haiAreaSize = new Vector2(700, 600);
        [SerializeField] private UISprite unlockButtonSprite;

        /// <summary>
        /// The manager of the playable grid. LoadNewMat and ShowStageClearWindow set it to
        /// shManageList[0], so selectability and alive counts always refer to panel 0.
        /// </summary>
        public ShanghaiManager shManager;
        /// <summary>
        /// One manager per panel slot, at the same index as MultihdoList; ShowStageClearWindow
        /// removes index 0 so the rest move up one place.
        /// </summary>
        public List<ShanghaiManager> shManageList = new List<ShanghaiManager>();
        /// <summary>
        /// Holds four List&lt;HaiDisplayObject&gt; stored as object and cast back where used; the
        /// index order matches targetPanel and shManageList.
        /// </summary>
        public List<object> MultihdoList;

        /// <summary>
        /// The first tile of a pending pair, or null when nothing is selected.
        /// </summary>
        public HaiDisplayObject selectedHaiObject { get; private set; }

        /// <summary>
        /// Consts.INFINITE_STAGE_RETRY_COUNT means unlimited retries, undos and hints (see
        /// IsInfiniteStageRetryCount). Values below it count retries left, and RetryStage lowers
        /// it by one.
        /// </summary>
        int stageRetryCnt = Consts.MAX_STAGE_RETRY_COUNT;
        //hai select flag
        private bool isRoundStarted = false;
        /// <summary>
        /// Stays false while a grid is built or a deadlock notice is shown; OnSelectHai ignores
        /// taps unless both this and isRoundStarted are true.
        /// </summary>
        private bool isHaiSelectable = false;
        private TextAsset datFile;
        private StageDataColumn stageData;
        /// <summary>
        /// pairIDs hinted this round. Its length is the number of hints used, and RoundStart clears
        /// it.
        /// </summary>
        List<int> hintList = new List<int>();

        /// <summary>
        /// Undos used this round. RoundStart resets it, and it is not raised in unlimited mode.
        /// </summary>
        int undoNum;
        /// <summary>
        /// Retries used, raised by RetryStage and shown through StageRetryCount; RoundStart does
        /// not reset it.
        /// </summary>
        int retryNum;

        /// <summary>
        /// Seed drawn by RoundStart for a new grid and handed to CreateHaiView.
        /// </summary>
        private int SaveRandSeed = 0;


        #region HaiDisplayObjectPair
        /// <summary>
        /// Holds the two tiles removed by one match, so one undo can bring both back together.
        /// </summary>
        private class HaiDisplayObjectPair
        {
            public HaiDisplayObject hai1
            { get; private set; }

            public HaiDisplayObject hai2
            {
                get;
                private set;
            }

            public HaiDisplayObjectPair(HaiDisplayObject a, HaiDisplayObject b)
            {
                this.hai1 = a;
                this.hai2 = b;
            }
        }
        #endregion

        [SerializeField] UICustomFontLabel hintButtonLabel;
        [SerializeField] UICustomFontLabel undoButtonLabel;
        [SerializeField] UICustomFontLabel retryButtonLabel;

        //undo list
        private Stack<HaiDisplayObjectPair> undoBuffer = new Stack<HaiDisplayObjectPair>();

        //Effect Panel
        [SerializeField] GameObject[] effectBase;

        /// <summary>
        /// Round number for the RoundNum label. RoundStart shows it and then increments it, so the
        /// first round shows ROUND 1.
        /// </summary>
        int StageCount = 1;
        [SerializeField] GameObject HidenCollider;
        [SerializeField] GameObject StartCollider;

        /// <summary>
        /// Indexed with the same random index as effectBase in OnSelectHai, so it needs at least as
        /// many clips as effectBase has prefabs.
        /// </summary>
        [SerializeField] AudioClip[] gameSE;
        [SerializeField] AudioClip selectHaiSnd;
        CountUpTimer2 roundTimer;
        StageBHMenuWindow stageUI;
        /// <summary>
        /// True until the first successful match starts roundTimer, so later matches never restart
        /// it.
        /// </summary>
        bool GoTimer = true;
        bool isGameOver;

        /// <summary>
        /// Matches made in the whole scene. It is never reset, so every later match weighs more in
        /// the score.
        /// </summary>
        int ScoreHaiCount;
        int ScoreHaiCombo = 1;
        /// <summary>
        /// Type ID and category of the previous match, compared on the next match for the 50-point
        /// bonus and the combo; both start at 0.
        /// </summary>
        uint ScoreHaiType;
        int ScoreTotal;
        ushort ScoreCategory;
        [SerializeField] UICustomFontLabel ScoreLabel;

        int LimitTime = 1200;

        int HaiKazu;

        public string INFORMATION;
        List<StageDataColumn> ListDataColumn = new List<StageDataColumn>();
        /// <summary>
        /// Number of grids generated so far. LoadNewMat uses it to pick a difficulty band and then
        /// increments it, and ShowStageClearWindow uses it to index ListDataColumn.
        /// </summary>
        public int MapListCnt { get; private set; } //minimap　を参照済みカウンタ

        /// <summary>
        /// Called by roundTimer on each update. n counts whole seconds left, and the bar loses 20
        /// units per second from 600: timeCount 7.35 gives (int)73.5 = 73, so per = 200*73/100 =
        /// 146 and the width is 454. At 30 s the width reaches 0, and once n is negative the bar is
        /// hidden.
        /// </summary>
        private void TimeUpdate(CountUpTimer2 timer)
        {
            int n = startTime - (int)timer.timeCount;
            if (n >= 0)
            {
                this.gameTime.text = string.Empty + n;
                int per = (200 * (int)(timer.timeCount * 10)) / 100;
                TimeBar.width = (600 - per);
            }
            else  //0になったら、制限時間経過
            {
                TimeBar.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Runs when roundTimer completes. The popup shows ScoreTotal, and closing it returns to
        /// the stage select scene.
        /// </summary>
        private void TimeOver(CountUpTimer2 timer)
        {
            SimplePopup plp = PopupUtil.CreatePopup<SimplePopup>();
            plp.Title = "Game Result";
            plp.Body = "Score : " + ScoreTotal;
            plp.OnCloseFinish = () =>
            {
                SceneChange("StageSelectVer2");
            };
        }

        [SerializeField]
        UISprite retryButtonSprite;

        #region DataManager
        private DataManager dataManager;
        #endregion

        /// <summary>
        /// Sets up in this order: the timer, four empty display lists, a manager that LoadNewMat
        /// later replaces, the labels, the stage data, the background load, the fade-in, the music
        /// and then the first round.
        /// </summary>
        IEnumerator Start()
        {
            bool isContinue = false;

            isGameOver = false;

            MapListCnt = 0;

            Random.seed = (int)System.DateTime.Now.Ticks;

            // The timer is a child object whose callbacks drive the countdown display and the
            // game-over popup.
            roundTimer = NGUITools.AddChild<CountUpTimer2>(gameObject);
            roundTimer.onUpdate = TimeUpdate;
            roundTimer.onComplete = TimeOver;

            MultihdoList = new List<object>();
            // One playable grid plus three previews, matching the four targetPanel entries.
            for(int i = 0; i < 4; i++)
            {
                List<HaiDisplayObject> hdoList = new List<HaiDisplayObject>();
                MultihdoList.Add(hdoList);
            }
            shManager = new ShanghaiManager(0);

            UpdateButtonLabel();

            dataManager = commonManager.GetOptionManager<DataManager>();

            StageManager stagemanager = ObnedorTools.CreateFromResourcePrefabInParent<StageManager>("Prefabs/Shanghai/MiniMap", gameObject);

            StageData sd = Instantiate(stagemanager.stagedata) as StageData;

            // ListDataColumn is indexed by MiniHaiList results and by MapListCnt, so the prefab's
            // StageList needs an entry for every index those can produce.
            foreach(StageDataColumn sdc in sd.StageList)
                ListDataColumn.Add(sdc.Clone() as StageDataColumn);

            // Starts from the first column because MapListCnt is 0. stageData drives the music
            // choice, the parameters in CreateHaiView and the fallback layout in LoadNewMat.
            stageData = ListDataColumn[MapListCnt].Clone() as StageDataColumn;

            yield return StartCoroutine(LoadModelBG());

            yield return StartCoroutine(this.FadeIn());

            #region sound
            if (stageData != null && isGameOver == false)
            {
                BGMManager bgmManager =
                    commonManager.GetOptionManager<BGMManager>();
                bgmManager.StartBGM(BGMManager.BGMType.Game_hard, isLoop: true);
            }
            #endregion

            HaiKazu = ShanghaiManager.getHaiNumFromDatFile(stageData.DatFile.bytes);

            if (isContinue == false)
            {
                yield return StartCoroutine(RoundStart(true));
            }

            // Shown once the first round is ready; the close callback does nothing.
            SimplePopup popup = PopupUtil.CreatePopup<SimplePopup>();
            popup.Title = "INFORMATION";
            popup.Body = this.INFORMATION;
            popup.OnCloseFinish = () =>
            {
            };
        }

        /// <summary>
        /// Loads the background scene additively and polls one frame at a time until its onFinished
        /// callback sets the flag. Start waits on it before fading in.
        /// </summary>
        private IEnumerator LoadModelBG()
        {
            SceneLoader sl = SceneLoader.Create("ns_bg_bh_all", SceneLoader.LoadType.Additive);
            bool isModelBGLoadFinish = false;
            sl.onFinished += () =>
            {
                isModelBGLoadFinish = true;
            };
            while (!isModelBGLoadFinish)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Seeds the playable manager with rand, then lets LoadNewMat fill the slots that lack a
        /// manager. The stageData values are passed on, but LoadNewMat replaces them for each slot
        /// it generates.
        /// </summary>
        private IEnumerator CreateHaiView(int rand)
        {
            int stacking = 0;
            float rate_l = 0;

            if (stageData != null)
            {
                stacking = stageData.StackingCount;
                rate_l = stageData.Set24Rate;
                datFile = stageData.DatFile;
            }
            shManager.SetRandomSeed(rand);
            yield return StartCoroutine(LoadNewMat(datFile, rate_l, stacking, true));

            // Places the panels in their home layout, with the main grid at (100,-50) and the
            // previews at half scale. This runs only while MapListCnt is below 5: it is 4 after
            // the first build, later builds have raised it to 5 or more, and ShowStageClearWindow
            // sets the same positions itself.
            if (MapListCnt < 5)
            {
                targetPanel[0].transform.localPosition = new Vector3(100, -50f, 0.0f);
                targetPanel[1].transform.localScale = new Vector3(0.5f, 0.5f, 1.0f);
                targetPanel[1].transform.localPosition = new Vector3(-300, 50f, 0.0f);
                targetPanel[2].transform.localScale = new Vector3(0.5f, 0.5f, 1.0f);
                targetPanel[2].transform.localPosition = new Vector3(-400, -200f, 0.0f);
                targetPanel[3].transform.localScale = new Vector3(0.5f, 0.5f, 1.0f);
                targetPanel[3].transform.localPosition = new Vector3(-750, -200f, 0.0f);
            }
        }


        /// <summary>
        /// Resets the round and, when newMat is set, builds any missing grids. StartCollider is
        /// active and both flags are false until the end, so taps during the yields are ignored.
        /// With newMat false, as in RetryStage, the same tiles stay and are only revived through
        /// AllActivate.
        /// </summary>
        IEnumerator RoundStart(bool newMat)
        {
            isRoundStarted = false;
            isHaiSelectable = false;
            selectedHaiObject = null;

            foreach (List<HaiDisplayObject> hdoList in MultihdoList)
            {
                hdoList.ForEach((obj) =>
                {
                    obj.SetSelect(false);
                });
            }
            StartCollider.SetActive(true);
            // Undo entries and hints belong to one round; undoNum resets here, but the retry
            // counters do not.
            undoBuffer.Clear();
            hintList.Clear();
            undoNum = 0;

            UpdateButtonLabel();

            foreach (List<HaiDisplayObject> hdoList in MultihdoList)
            {
                hdoList.ForEach((obj) =>
                {
                    obj.isFuse = false;
                });
            }

            if (newMat)
            {
                SaveRandSeed = Random.Range(0, 20000000);
                yield return StartCoroutine(CreateHaiView(SaveRandSeed));
            }
            Debug.Log("????  = " + this.MapListCnt);
            gameTime.text = string.Empty + startTime;
            // Revives every tile in every panel and recomputes the selectable tiles of panel 0
            // before the grid is shown.
            AllActivate();
            yield return null;

            #region  
            // Each list's tiles are set to alpha 0 and then back to 1. Because jiwa_count reaches
            // the list size inside the foreach, the wait loop exits at once.
            if (newMat)
            {
                int cnt = 0;
                foreach (List<HaiDisplayObject> hdoList in MultihdoList)
                {
                    hdoList.ForEach((x) =>
                    {
                        x.alpha = 0.0f;
                    });

                    int jiwa_count = 0;
                    foreach (HaiDisplayObject hdo in hdoList)
                    {
                        jiwa_count++;
                        hdo.alpha = 1.0f;
                    }

                    while (true)
                    {
                        if (jiwa_count >= hdoList.Count)
                        {
                            break;
                        }
                        yield return 0;
                    }
                    cnt++;
                }
            }
            #endregion

            // Brings every panel to full alpha, including grids that were not rebuilt in this
            // call.
            foreach (List<HaiDisplayObject> hdoList in MultihdoList)
            {
                hdoList.ForEach((obj) =>
                {
                    obj.alpha = 1.0f;
                });
            }
            isHaiSelectable = true;
            StartCollider.SetActive(false);
            isRoundStarted = true;

            RoundNum.text = "ROUND  " + StageCount;
            StageCount++;
        }

        /// <summary>
        /// Handles taps on panel 0, the only panel whose tiles get onPress. Returns true when the
        /// tap selects a first tile or completes a match, and false when the tap is ignored or
        /// replaces the selection.
        /// </summary>
        public bool OnSelectHai(HaiDisplayObject hai)
        {
            if (!isRoundStarted || !isHaiSelectable) return false;

            if (selectedHaiObject == null)
            {
                selectedHaiObject = hai;
                selectedHaiObject.SetSelect(true);
                SEManager seManager = commonManager.GetOptionManager<SEManager>();
                seManager.PlayOneShot(selectHaiSnd);
                selectedHaiObject.SelectScalAnimation(targetPanel[0], true);
            }
            else
            {
                SEManager SEManager = commonManager.GetOptionManager<SEManager>();
                HaiDisplayObject selectedHai = this.selectedHaiObject;

                // A match needs equal type IDs and two different objects. Tapping the selected
                // tile again falls to the else branch, where it is deselected and reselected, so
                // it stays selected.
                if (selectedHai.haiObject.type.ID == hai.haiObject.type.ID
                        && selectedHai != hai)
                {
                    // Pushed before Kill so that an undo can revive both tiles.
                    this.undoBuffer.Push(new HaiDisplayObjectPair(selectedHai, hai));

                    hai.SetSelect(true);
                    selectedHai.Kill();
                    hai.Kill();
                    ClearHint(selectedHai.haiObject);
                    // Shadow flags are refreshed only on panel 0, since that is the only panel
                    // tiles are removed from.
                    List<HaiDisplayObject> Gamepanel1 = MultihdoList[0] as List<HaiDisplayObject>;
                    Gamepanel1.ForEach((obj) =>
                    {
                        obj.CheckShadowFlag();
                    });

                    // One random index picks both the effect prefab and the sound clip.
                    int soundNum = Random.Range(0, effectBase.Count());
                    #region 0712変更
                    //effect_start
                    GameObject effect1 = NGUITools.AddChild(targetPanel[0], effectBase[soundNum]);
                    // Each effect is placed at its removed tile's position, with z lowered by 10,
                    // and destroys itself when its animation completes.
                    effect1.transform.localPosition = new Vector3(selectedHai.transform.localPosition.x, selectedHai.transform.localPosition.y, selectedHai.transform.localPosition.z - 10);
                    effect1.GetComponent<SpriteAnimationOnComplete>().onComplete = (sa) =>
                    {
                        Destroy(effect1);
                    };

                    GameObject effect2 = NGUITools.AddChild(targetPanel[0], effectBase[soundNum]);
                    effect2.transform.localPosition = new Vector3(hai.transform.localPosition.x, hai.transform.localPosition.y, hai.transform.localPosition.z - 10);
                    effect2.GetComponent<SpriteAnimationOnComplete>().onComplete = (sa) =>
                    {
                        Destroy(effect2);
                    };
                    SEManager.PlayOneShot(gameSE[soundNum]);
                    // Selectables are recomputed before CheckStatus so the deadlock test sees the
                    // grid without this pair.
                    this.shManager.updateSelectable();
                    selectedHaiObject = null;
                    // CheckStatus may start ShowStageClearWindow, which stops the timer at once
                    // but waits 0.5 s before swapping panels, so the scoring below still applies
                    // to this match.
                    CheckStatus();

                    selectedHai.SelectScalAnimation(targetPanel[0], false);
                    hai.SelectScalAnimation(targetPanel[0], false);
                    #endregion
                    int Haisuuten = 0;
                    int KoteiPoint = 0;
                    ushort haitype = (ushort)selectedHai.haiObject.type.Category;
                    if (haitype == 7 || haitype == 8)    //風牌の得点
                    {
                        KoteiPoint = 9;
                    }
                    else if (haitype == 4 || haitype == 5 || haitype == 6)    //三元牌の得点
                    {
                        KoteiPoint = 7;
                    }
                    else   //数牌と字牌
                    {
                        KoteiPoint = 5;
                    }
                    // Same category as the previous match raises the combo; any other category
                    // resets it to 1. Because ScoreCategory starts at 0, a first match of category
                    // 0 already counts as combo 2.
                    if (haitype == this.ScoreCategory)
                    {
                        ScoreHaiCombo++;
                    }
                    else
                    {
                        this.ScoreCategory = haitype;
                        ScoreHaiCombo = 1;
                    }
                    bool SanRentou = true;
                    if (SanRentou == true)
                    {
                        // The 50-point bonus applies when this match's type ID equals the previous
                        // match's; otherwise the new ID is recorded.
                        if (this.ScoreHaiType == selectedHai.haiObject.type.ID)
                        {
                            Haisuuten = 50;
                        }
                        else
                        {
                            this.ScoreHaiType = selectedHai.haiObject.type.ID;
                        }
                        this.ScoreHaiCount++;
                        // Adds base * (ScoreHaiCount * combo) + bonus. Example: a first match of
                        // category 1 with a new type gives 5*(1*1)+0 = 5. A next match of category
                        // 1 with the same type ID has combo 2, count 2 and the bonus, giving
                        // 5*(2*2)+50 = 70, for a total of 75.
                        this.ScoreTotal += (KoteiPoint * (this.ScoreHaiCount * this.ScoreHaiCombo) + Haisuuten);
                        ScoreLabel.text = string.Format("{0}", this.ScoreTotal);
                    }
                    // The first match starts the countdown from 0 toward startTime.
                    if (GoTimer == true)
                    {
                        roundTimer.TimerStart(0f, startTime);
                        GoTimer = false;
                    }
                    return true;
                }
                else
                {
                    // A mismatch makes the new tile the selection and deselects the old one,
                    // returning false.
                    selectedHai.SetSelect(false);
                    hai.SetSelect(true);
                    selectedHaiObject = hai;
                    this.selectedHaiObject.SelectScalAnimation(targetPanel[0], true);
                    SEManager.PlayOneShot(selectHaiSnd);
                    return false;
                }
            }
            // Reached only after selecting a first tile.
            return true;
        }

        /// <summary>
        /// Counts the hinted tiles across all panels that are still alive and share the removed
        /// tile's type ID. Only when exactly one is found are all hint flags in every panel
        /// cleared; any other count leaves the hints untouched.
        /// </summary>
        public void ClearHint(HaiObject gettable)
        {
            int cnt = 0;
            foreach (List<HaiDisplayObject> hdoList in MultihdoList)
            {
                foreach (HaiDisplayObject hdo in hdoList)
                {
                    if(hdo.isHint && hdo.haiObject.isAlive && hdo.haiObject.type.ID == gettable.type.ID)
                    {
                        cnt++;
                    }
                }
            }
            if (cnt == 1)
            {
                foreach (List<HaiDisplayObject> hdoList in MultihdoList)
                {
                    foreach (HaiDisplayObject hdo in hdoList)
                    {
                        if (hdo.isHint)
                        {
                            hdo.isHint = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drops the pending selection; UndoLastMinuteGetHai calls this before reviving tiles.
        /// </summary>
        public void OutSideClick()
        {
            if (selectedHaiObject != null)
            {
                selectedHaiObject.SetSelect(false);
                selectedHaiObject = null;
            }
        }

        /// <summary>
        /// Revives every tile in every panel as deselected, unhinted and at scale 1, but only
        /// shManager, the manager of panel 0, recomputes selectability.
        /// </summary>
        void AllActivate()
        {
            foreach (List<HaiDisplayObject> hdoList in MultihdoList)
            {
                hdoList.ForEach((x) =>
                {
                    x.SetSelect(false);
                    x.Respone();
                    x.transform.localScale = new Vector3(1, 1, 1);

                    x.isHint = false;
                });
            }
            shManager.updateSelectable();
        }

        /// <summary>
        /// Maps a grid count to a random ListDataColumn index within a band; integer Random.Range
        /// excludes its upper bound. So cnt 1 gives 1 to 6, cnt 5 uses startTime (30) as its bound
        /// and gives 25 to 29, and any count of 7 or more gives 34 to 53.
        /// </summary>
        int MiniHaiList(int cnt)
        {
            int MiniList = 0;
            if (cnt == 0)//0
            {
                MiniList = 0;
            }
            else if (cnt == 1)//1-6
            {
                MiniList = Random.Range(1, 7);
            }
            else if (cnt == 2)//7-12
            {
                MiniList = Random.Range(7, 13);
            }
            else if (cnt == 3)//13-18
            {
                MiniList = Random.Range(13, 19);
            }
            else if (cnt == 4)//19-24
            {
                MiniList = Random.Range(19, 25);
            }
            else if (cnt == 5)//25-29
            {
                MiniList = Random.Range(25, startTime);
            }
            else if (cnt == 6)//30-34
            {
                MiniList = Random.Range(startTime, 35);
            }
            else//34-53
            {
                MiniList = Random.Range(34, 54);
            }
            return MiniList;
        }

        /// <summary>
        /// For each of the four slots: where shManageList already has a manager, the tiles are only
        /// rewired; otherwise a manager is appended and its grid generated. On the first call all
        /// four slots are generated, and after a clear only slot 3 is. For every generated slot,
        /// the passed-in parameters are replaced by the ListDataColumn entry chosen by MiniHaiList,
        /// and easy is forced to false.
        /// </summary>
        IEnumerator LoadNewMat(TextAsset ta, float set2_rate,int stack_num, bool easy)
        {
            int cnt = 0;

            foreach (List<HaiDisplayObject> hdoList in MultihdoList)
            {
                if (shManageList.Count > cnt)
                {
                    // The lambdas read cnt when they run; ForEach runs them at once, so they see
                    // this slot's index. Only panel 0 gets the press handler and an enabled
                    // collider.
                    hdoList.ForEach((obj) =>
                    {
                        if (cnt == 0)
                            obj.onPress = OnSelectHai;
                        obj.alpha = 1.0f;
                        if (cnt > 0)
                            obj.gameObject.collider.enabled = false;
                        else
                            obj.gameObject.collider.enabled = true;
                    });
                    cnt++;
                }
                else
                {
                    shManageList.Add(new ShanghaiManager(0));
                    shManageList[cnt].SetRandomSeed(Random.Range(0, 20000000));
                    // On the first call MapListCnt runs from 0 to 3, giving index 0, then one
                    // index from each of 1–6, 7–12 and 13–18.
                    int MLC = MiniHaiList(MapListCnt);
                    ta = ListDataColumn[MLC].DatFile;
                    set2_rate = ListDataColumn[MLC].Set24Rate;
                    stack_num = ListDataColumn[MLC].StackingCount;
                    easy = false;

                #region 麻雀牌生成コード
                    shManageList[cnt].loadDatFile(ta.bytes);
                    bool ret = false;
                    int retry = 0;
                    // Makes up to 300 layout attempts, waiting one frame after each failure so
                    // generation is spread over frames.
                    for (retry = 0; retry < 300; retry++)
                    {
                        ret = shManageList[cnt].matMake(set2_rate, stack_num, easy);
                        if (ret)
                        {
                            Debug.Log("Success : " + retry + " Stack : " + shManager.StakingNum);
                            break;
                        }
                        else
                        {
                            Debug.Log("Failed : " + shManager.errorMessage);
                            //新しい牌を取り直す
                            yield return null;
                        }
                    }
                    // After 300 failures, reseeds with stageData.RandomNum, tries once more with
                    // stageData's rate and stacking, and logs an event carrying the stage number.
                    if (!ret)
                    {
                        shManageList[cnt].SetRandomSeed(stageData.RandomNum);
                        ret = shManageList[cnt].matMake(stageData.Set24Rate, stageData.StackingCount, easy);
                        UniLibInternal.FlurryWrapper.LogEvent("FinalLimit:" + stageData.StageNum);
                    }
                    // On success, this slot's old tile objects are destroyed and new ones are
                    // built under targetPanel[cnt], kept at alpha 0 until RoundStart shows them.
                    // On failure the old list stays as it was.
                    if (ret)
                    {
                        hdoList.ForEach((x) =>
                        {
                            Destroy(x.gameObject);
                        });
                        hdoList.Clear();
                        hdoList.AddRange(HaiDisplayObject.MatViewMake(targetPanel[cnt], shManageList[cnt].haiList.ToArray(), haiAtlas));
                        hdoList.ForEach((obj) =>
                        {
                            if (cnt == 0)
                                obj.onPress = OnSelectHai;
                            obj.alpha = 0.0f;
                            if (cnt > 0)
                                obj.gameObject.collider.enabled = false;
                        });
                    }
                    else
                    {
                        Debug.LogError("MatMake Failed");
                    }
                #endregion
                    // cnt and MapListCnt advance even when generation failed.
                    cnt++;
                    MapListCnt++;
                }
            }
            // The playable manager becomes slot 0's, whether that slot was just generated or moved
            // up by a clear.
            shManager = shManageList[0];
        }

        /// <summary>
        /// Runs after each match. The grid counts as cleared when no tiles are alive. Otherwise it
        /// is deadlocked when fewer than two tiles are selectable, or when no type ID appears twice
        /// among them: A,B,A gives 2 types for 3 tiles, so play goes on; A,B,C gives 3 types for 3
        /// tiles, so it is a deadlock.
        /// </summary>
        void CheckStatus()
        {
            //すべての牌が抜かれた場合は勝利
            if (shManager.getAliveHaiCount() <= 0)
            {
                isRoundStarted = false;
                StartCoroutine(ShowStageClearWindow());
                return;
            }

            //選択可能牌から二つ組み合わせを作れないか最もう判定。
            HaiObject[] selectables = shManager.getSelectableHaiList(true);

            bool isDeadLock = false;

            if (selectables.Length <= 1)
            {
                //選択可能牌が0 or 1 の場合はまずありえない。
                isDeadLock = true;
            }
            else
            {
                //選択可能牌の中で全ての牌が一つしかない場合、残りはマッチしない牌なので、もう判定不可。
                HashSet<uint> types = new HashSet<uint>();
                foreach (HaiObject hai in selectables)
                {
                    types.Add(hai.type.ID);
                }
                if (types.Count >= selectables.Length)
                {
                    isDeadLock = true;
                }
            }

            // A deadlock leads through DelayStageRetry to the same panel shift that a clear uses.
            if (isDeadLock)
            {
                StartCoroutine(DelayStageRetry());
                return;
            }
        }

        /// <summary>
        /// Blocks taps and shows Tezumari for one second before ShowStageRetryWindow;
        /// isRoundStarted stays true throughout.
        /// </summary>
        IEnumerator DelayStageRetry()
        {
            isHaiSelectable = false;
            Tezumari.SetActive(true);
            yield return new WaitForSeconds(1.0f);
            Tezumari.SetActive(false);
            ShowStageRetryWindow();
        }

        /// <summary>
        /// Allowed while unlimited or while fewer than maxHintNum hints are used. Sorts the
        /// gettable tiles by ascending pairID and hints every tile, in any panel, that shares the
        /// type ID of the first.
        /// </summary>
        void UpdateHintState()
        {
            if (IsInfiniteStageRetryCount() || this.hintList.Count < this.maxHintNum)
            {
                Debug.Log("hintList.Count = " + this.hintList.Count + "   maxHintNum  = " + this.maxHintNum);
                foreach (List<HaiDisplayObject> hdoList in MultihdoList)
                {
                    hdoList.ForEach((obj) =>
                    {
                        obj.isHint = false;
                    });
                }

                HaiObject[] gettables = shManager.getGettbleHaiList();
                System.Array.Sort<HaiObject>(gettables, (x, y) => { return x.pairID - y.pairID; });

                var hints = gettables.Where(hai => hai.type.ID == gettables[0].type.ID);

                // A pairID is added only when it differs from the last entry, so asking again for
                // the same pair costs nothing: with a maximum of 3, two hints on the same pair
                // leave HintCount at 2.
                if (hintList.Count <= 0 || hintList[hintList.Count - 1] != gettables[0].pairID) {
                    hintList.Add(gettables[0].pairID);
                }
                foreach (HaiObject hai in hints)
                {
                    foreach (List<HaiDisplayObject> hdoList in MultihdoList)
                    {
                        hdoList.ForEach((obj) =>
                        {
                            if (hai == obj.haiObject)
                            {
                                obj.isHint = true;
                            }
                        });
                    }
                }

                SEManager seManager = commonManager.GetOptionManager<SEManager>();
                seManager.PlayOneShot(selectHaiSnd);

                UpdateButtonLabel();

            }
        }

        /// <summary>
        /// When stageData is set, BlackHole 4 is turned into 2. Then BlackHole 2, or a rank-up
        /// stage not yet cleared, picks the hard track, and anything else picks the normal one.
        /// Taps are re-enabled before the undo runs.
        /// </summary>
        void UndoLastMinuteGetHaiBGM()
        {
            if (stageData != null)
            {
                if (commonManager.bhManager.BlackHole == 4)
                {
                    commonManager.bhManager.BlackHole = 2;
                }
                BGMManager bgmManager =
                    commonManager.GetOptionManager<BGMManager>();
                if (commonManager.bhManager.BlackHole == 2)
                {
                    bgmManager.StartBGM(BGMManager.BGMType.Game_hard, isLoop: true);
                }
                else if (stageData.isRankUp && !stageData.isCleared)
                {
                    bgmManager.StartBGM(BGMManager.BGMType.Game_hard, isLoop: true);
                }
                else
                {
                    bgmManager.StartBGM(BGMManager.BGMType.Game_noarml, isLoop: true);
                }
                isHaiSelectable = true;
            }

            UndoLastMinuteGetHai();
        }

        /// <summary>
        /// Needs a stored pair and undoNum below maxUndoNum. Revives the last matched pair,
        /// recomputes selectability and clears the hints; ScoreTotal and ScoreHaiCount are left as
        /// they are.
        /// </summary>
        void UndoLastMinuteGetHai()
        {
            if (this.undoBuffer.Count > 0 && undoNum < this.maxUndoNum)
            {
                this.OutSideClick();

                HaiDisplayObjectPair pair = this.undoBuffer.Pop();
                pair.hai1.Respone();
                pair.hai2.Respone();
                this.shManager.updateSelectable();
                #region 不具合Fix← 無限回数のとき、Undoカウントを加算させない
                // With unlimited retries the counter is not increased.
                if (stageRetryCnt < Consts.INFINITE_STAGE_RETRY_COUNT)
                {
                    undoNum++;
                }
                #endregion
                UpdateButtonLabel();

                foreach (List<HaiDisplayObject> hdoList in MultihdoList)
                {
                    hdoList.ForEach((obj) =>
                    {
                        obj.isHint = false;
                    });
                }

                SEManager seManager = commonManager.GetOptionManager<SEManager>();
                seManager.PlayOneShot(selectHaiSnd);
            }
        }

        /// <summary>
        /// The retry gate reads stageRetryCnt and needs at least 1 unless unlimited. Otherwise an
        /// item popup opens, and closing it through its left button refreshes the labels and opens
        /// the retry popup.
        /// </summary>
        void OnClickRetryButton()
        {
            if (IsSufficientStageRetryCount(1))
            {
                OpenRetryPopup();
            }
            else
            {
                UnlimitedItemPopup popup = PopupUtil.CreatePopup<UnlimitedItemPopup>();
                popup.OnLeftButtonCloseFinish = () =>
                {
                    UpdateButtonLabel();
                    OpenRetryPopup();
                };
            }
        }

        /// <summary>
        /// Does nothing in unlimited mode; otherwise opens the same item popup as
        /// OnClickRetryButton.
        /// </summary>
        void OnClickBuyItemButton()
        {
            if (IsInfiniteStageRetryCount())
            {
                return;
            }

            UnlimitedItemPopup popup = PopupUtil.CreatePopup<UnlimitedItemPopup>();
            popup.OnLeftButtonCloseFinish = () =>
            {
                UpdateButtonLabel();
                OpenRetryPopup();
            };
        }

        void OpenRetryPopup()
        {
            RetryPopup popup = PopupUtil.CreatePopup<RetryPopup>();
        }

        /// <summary>
        /// Replays the same layout and resumes the timer that TimeStop paused.
        /// </summary>
        public void RetrySame()
        {
            RetryStage();
            TimeReplay();
        }

        /// <summary>
        /// In unlimited mode both used-counters are zeroed first. The labels then show HintCount,
        /// UndoCount and StageRetryCount, and the unlock button is disabled.
        /// </summary>
        public void UpdateButtonLabel()
        {
            ShanghaiStatus ShStatus = UserDataUtil.GetShanghaiStatus();

            if(IsInfiniteStageRetryCount())
            {
                undoNum = retryNum = 0;
            }
            hintButtonLabel.text = string.Format("{0}", HintCount);
            undoButtonLabel.text = string.Format("{0}", UndoCount);
            retryButtonLabel.text = string.Format("{0}", StageRetryCount);
            if (IsInfiniteStageRetryCount())
            {
                DisableUnlockButton();
            }
        }

        private void DisableUnlockButton()
        {
            unlockButtonSprite.color = Consts.DISABLE_BUTTON_COLOR;
            unlockButtonSprite.collider.enabled = false;
        }

        /// <summary>
        /// Unlimited mode shows maxUndoNum + 1, which is 4 with a maximum of 3, one above any
        /// limited value.
        /// </summary>
        public int UndoCount
        {
            get
            {
                if (IsInfiniteStageRetryCount())
                {
                    return maxUndoNum + 1;
                }

                return this.maxUndoNum - undoNum;
            }
        }

        /// <summary>
        /// Counted from retryNum, which is separate from stageRetryCnt, the counter that gates
        /// OnClickRetryButton; RetryStage changes both.
        /// </summary>
        public int StageRetryCount
        {
            get
            {
                if (IsInfiniteStageRetryCount())
                {
                    return Consts.INFINITE_STAGE_RETRY_COUNT;
                }
                return this.maxRetryNum - retryNum;
            }
        }

        /// <summary>
        /// Hints used are the entries in hintList.
        /// </summary>
        public int HintCount
        {
            get
            {
                if (IsInfiniteStageRetryCount())
                {
                    return maxHintNum + 1;
                }

                return this.maxHintNum - hintList.Count;
            }
        }

        /// <summary>
        /// Serves both clears and deadlocks. Stops the timer, waits 0.5 s, then tweens over 0.2 s:
        /// panel 0 slides to x 750 and each preview moves to the next panel's spot, with panel 1
        /// growing to full scale. After 0.25 s the panels snap back home, and their children move
        /// down one panel, so the panel objects stay while the grids shift.
        /// </summary>
        IEnumerator ShowStageClearWindow()
        {
            roundTimer.TimerStop(false);

            yield return new WaitForSeconds(0.5f);
            TweenPosition.Begin(targetPanel[0], 0.2f, new Vector3(750, -50f, 0.0f));
            TweenPosition.Begin(targetPanel[1], 0.2f, new Vector3(100, -50f, 0.0f));
            TweenScale.Begin(targetPanel[1], 0.2f, new Vector3(1f, 1f, 1.0f));
            TweenPosition.Begin(targetPanel[2], 0.2f, new Vector3(-300, 50f, 0.0f));
            TweenPosition.Begin(targetPanel[3], 0.2f, new Vector3(-400, -200f, 0.0f));

            yield return new WaitForSeconds(0.25f);
            targetPanel[0].transform.localPosition = new Vector3(100, -50f, 0.0f);
            targetPanel[1].transform.localScale = new Vector3(0.5f, 0.5f, 1.0f);
            targetPanel[1].transform.localPosition = new Vector3(-300, 50f, 0.0f);
            targetPanel[2].transform.localScale = new Vector3(0.5f, 0.5f, 1.0f);
            targetPanel[2].transform.localPosition = new Vector3(-400, -200f, 0.0f);
            targetPanel[3].transform.localScale = new Vector3(0.5f, 0.5f, 1.0f);
            targetPanel[3].transform.localPosition = new Vector3(-750, -200f, 0.0f);

            ObnedorTools.DestroyChildren(targetPanel[0]);
            ObnedorTools.ChildMoveObject(targetPanel[1], targetPanel[0]);
            ObnedorTools.ChildMoveObject(targetPanel[2], targetPanel[1]);
            ObnedorTools.ChildMoveObject(targetPanel[3], targetPanel[2]);

            // Shifts the lists to match the panels: the first display list and manager are
            // dropped, and an empty list is appended for slot 3. stageData becomes
            // ListDataColumn[MapListCnt], and RoundStart(true) then generates only slot 3.
            MultihdoList.Remove(MultihdoList[0]);
            stageData = ListDataColumn[MapListCnt].Clone() as StageDataColumn;
            List<HaiDisplayObject> hdoList = new List<HaiDisplayObject>();
            MultihdoList.Add(hdoList);
            shManageList.Remove(shManageList[0]);
            shManager = shManageList[0];

            StartCoroutine(RoundStart(true));
            // Runs right after RoundStart begins, so the countdown keeps going while the new grid
            // is generated.
            roundTimer.TimerReStart();
        }
        void GotoStageSelect()
        {
            this.SceneChange("StageSelectVer2");
        }
        void setAcPare()
        {
            BossStageClearPopup popup = PopupUtil.CreatePopup<BossStageClearPopup>();
        }

        /// <summary>
        /// The deadlock path reuses the panel shift of a clear.
        /// </summary>
        void ShowStageRetryWindow()
        {
            StartCoroutine(ShowStageClearWindow());

            Debug.Log("Game NG");
        }

        /// <summary>
        /// For BlackHole 4 or 2, opens the retry menu prefab with undo allowed while undoNum is
        /// below maxUndoNum; for any other value it opens a DeadlockPopup.
        /// </summary>
        void TapHidenCollider()
        {
            HidenCollider.SetActive(false);

            DeadlockPopup dead = null;
            if (commonManager.bhManager.BlackHole == 4 || commonManager.bhManager.BlackHole == 2)
            {
                stageUI = ObnedorTools.CreateFromResourcePrefabInParent<StageBHMenuWindow>("Prefabs/UI/StageBHRetryWindow", commonManager.popupRoot.gameObject);
                if(undoNum < maxUndoNum)
                {
                    stageUI.setUndo(true);
                }
                else
                {
                    stageUI.setUndo(false);
                }
            }
            else
            {
                dead = PopupUtil.CreatePopup<DeadlockPopup>();
            }
        }

        /// <summary>
        /// Pauses the countdown; TimeReplay resumes it, as RetrySame does.
        /// </summary>
        void TimeStop()
        {
            roundTimer.TimerStop(true);
        }
        void TimeReplay()
        {
            roundTimer.TimerReStart();
        }

        /// <summary>
        /// Shows HidenCollider again after TapHidenCollider has hidden it.
        /// </summary>
        void ReView()
        {
            HidenCollider.SetActive(true);
        }
        /// <summary>
        /// Costs one retry, none when unlimited, and replays the same layout (newMat false). With
        /// BlackHole 4 it becomes 2, which picks the hard music.
        /// </summary>
        void RetryStage()
        {
            if (!IsInfiniteStageRetryCount())
            {
                stageRetryCnt--;
            }
            if (commonManager.bhManager.BlackHole == 4)
            {
                commonManager.bhManager.BlackHole = 2;
            }
            // RoundStart(false) keeps the tiles; it runs at once up to its first yield, so the
            // tiles are revived before the music is chosen. The music choice follows the same rule
            // as UndoLastMinuteGetHaiBGM.
            StartCoroutine(RoundStart(false));

            #region 再試行失敗時に色が変わらない
            if (stageData != null)
            {
                BGMManager bgmManager =
                    commonManager.GetOptionManager<BGMManager>();

                if (commonManager.bhManager.BlackHole == 2)
                {
                    bgmManager.StartBGM(BGMManager.BGMType.Game_hard, isLoop: true);
                }
                else if (stageData.isRankUp && !stageData.isCleared)
                {
                    bgmManager.StartBGM(BGMManager.BGMType.Game_hard, isLoop: true);
                }
                else
                {
                    bgmManager.StartBGM(BGMManager.BGMType.Game_noarml, isLoop: true);
                }
            }
            #endregion

            ShanghaiStatus ShStatus = UserDataUtil.GetShanghaiStatus();
            #region 不具合Fix← undoとretryカウントが増える不具合(retryStageの方の関数だけが呼ばれるとき、UndoCountにも Retryが適応されるため)
            if (!IsInfiniteStageRetryCount())
            {
                // retryNum feeds the retry label through StageRetryCount.
                retryNum++;
            }
            #endregion
            UpdateButtonLabel();
        }

        /// <summary>
        /// Blocks taps and starts RoundStart(true). Once all four slots have managers, LoadNewMat
        /// only rewires them, so new grids are built only for slots without one. The music choice
        /// follows the same rule as RetryStage.
        /// </summary>
        void NewStage()
        {
            StartCollider.SetActive(true);
            StartCoroutine(RoundStart(true));
            #region 再試行失敗時に色が変わらない
            if (stageData != null)
            {
                BGMManager bgmManager =
                    commonManager.GetOptionManager<BGMManager>();

                if (commonManager.bhManager.BlackHole == 2)
                {
                    bgmManager.StartBGM(BGMManager.BGMType.Game_hard, isLoop: true);
                }
                else if (stageData.isRankUp && !stageData.isCleared)
                {
                    bgmManager.StartBGM(BGMManager.BGMType.Game_hard, isLoop: true);
                }
                else
                {
                    bgmManager.StartBGM(BGMManager.BGMType.Game_noarml, isLoop: true);
                }
            }
            #endregion
            Debug.Log("NewStage");
        }

        /// <summary>
        /// With BlackHole 2, opens the menu window prefab; otherwise opens the give-up popup, which
        /// is told how many grids were generated.
        /// </summary>
        void OnClickExitButton()
        {
            CommonManager cManager = CommonManager.GetInstance();
            if (cManager.bhManager.BlackHole == 2)
            {
                stageUI = ObnedorTools.CreateFromResourcePrefabInParent<StageBHMenuWindow>("Prefabs/UI/StageBHMenuWindow", cManager.popupRoot.gameObject);
            }
            else
            {
                OpenStopGameMainPopup();
            }
        }

        void OpenStopGameMainPopup()
        {
            GiveUpPopup plp = PopupUtil.CreatePopup<GiveUpPopup>();

            plp.CurrentBossStageCount = this.MapListCnt;
        }

        public bool IsHalfway()
        {
            int haiCount = 0;
            return haiCount > 0;
        }

        void OnApplicationPause(bool pause)
        {
            if (pause)
            {
                SaveContinuData();
            }
        }

        void OnDestroy()
        {
        }

        void SaveContinuData()
        {
        }

        IEnumerator ContinueFromData()
        {
            yield return null;
        }

        void Update()
        {

        }

        /// <summary>
        /// True when unlimited, or when stageRetryCnt covers the need: 0 retries left against a
        /// need of 1 gives false.
        /// </summary>
        private bool IsSufficientStageRetryCount(int needStageRetryCount)
        {
            if (IsInfiniteStageRetryCount())
            {
                return true;
            }

            return stageRetryCnt >= needStageRetryCount;
        }

        /// <summary>
        /// Unlimited mode holds only while stageRetryCnt exactly equals the constant.
        /// </summary>
        private bool IsInfiniteStageRetryCount()
        {
            return stageRetryCnt == Consts.INFINITE_STAGE_RETRY_COUNT;
        }
    }
}
