/*
 * Keeps per-area stage progress for this game object. SetStage loads the chosen area's
 * stage-select prefab, copies its stage list, appends one hidden locked stage, then overlays
 * progress read from that area's save file. Each save file is a four-byte version header followed
 * by scrambled UTF-16 JSON, and every read and write of these files goes through
 * readTextFromBinaryFile and writeBytesFromText. Clear results, server stage info and bulk unlocks
 * change the list or the files and are saved back. A legacy single-file save can be migrated into
 * the first area and then replayed to the server stage by stage before the main status is sent.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;	//< Dictionary
using System.Text; // for Encoding.

namespace Obnedor
{

    // -SH-:StageDataのデータ管理用
    public class DataManager : MonoBehaviour
    {

        /////////////////////////////////////////////////////////////////////
        // 定数
        private const int SaveDataVersion = 1 << 24;					///一応、バージョン管理をすることに。



        /////////////////////////////////////////////////////////////////////
        // 内部変数
        private StageManager stagemanager;
        /// <summary>
        /// Per-area save file names, appended to Application.persistentDataPath. Any SELECTED_AREA
        /// that reaches SetStage, WriteSaveData, UnlockStage or DeleteLocalStageFile must have an
        /// entry here, or the lookup throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<SELECTED_AREA, string> saveDataPath = new Dictionary<SELECTED_AREA, string>() {
			{ SELECTED_AREA.MOUSE, "/savedata_mouse.dat" },
			{ SELECTED_AREA.COW	 , "/savedata_cow.dat" },
			{ SELECTED_AREA.TIGER, "/savedata_tiger.dat" },
			{ SELECTED_AREA.RABBIT, "/savedata_rabbit.dat" },
			{ SELECTED_AREA.DRAGON, "/savedata_dragon.dat" },
			{ SELECTED_AREA.SNAKE, "/savedata_snake.dat" },
			{ SELECTED_AREA.HORSE, "/savedata_horse.dat" },
			{ SELECTED_AREA.SHEEP, "/savedata_sheep.dat" },
			{ SELECTED_AREA.MONKEY, "/savedata_monkey.dat" },
			{ SELECTED_AREA.CHICKEN, "/savedata_chicken.dat" },
			{ SELECTED_AREA.DOG, "/savedata_dog.dat" },
			{ SELECTED_AREA.WILDBOAR, "/savedata_wildboar.dat" },
		};

        /// <summary>
        /// Prefab names that SetStage loads from Prefabs/UI/StageSelect/, so AreaData3 is the
        /// prefab for TIGER. SetStage reads stagedata from the StageManager that the prefab
        /// returns.
        /// </summary>
        private readonly Dictionary<SELECTED_AREA, string> dataName = new Dictionary<SELECTED_AREA, string>() {
			{ SELECTED_AREA.MOUSE, "AreaData1" },
			{ SELECTED_AREA.COW	 , "AreaData2" },
			{ SELECTED_AREA.TIGER, "AreaData3" },
			{ SELECTED_AREA.RABBIT, "AreaData4" },
			{ SELECTED_AREA.DRAGON, "AreaData5" },
			{ SELECTED_AREA.SNAKE, "AreaData6" },
			{ SELECTED_AREA.HORSE, "AreaData7" },
			{ SELECTED_AREA.SHEEP, "AreaData8" },
			{ SELECTED_AREA.MONKEY, "AreaData9" },
			{ SELECTED_AREA.CHICKEN, "AreaData10" },
			{ SELECTED_AREA.DOG, "AreaData11" },
			{ SELECTED_AREA.WILDBOAR, "AreaData12" }, };


        /// <summary>
        /// Single legacy save read by IsExistOldSaveFile, CalcOldDataClearStageCount and
        /// ExistingMigrationData; this class never writes it.
        /// </summary>
        private const string OldSaveDataPath = "/savedata.dat";


        /// <summary>
        /// One continue file shared by all areas and mirrored from ContinueJson: ReadFromFile loads
        /// it, WriteSaveData rewrites or deletes it, and DeleteContinueFile removes it.
        /// </summary>
        private const string ContinueDataPath = "/continue.dat";


        /////////////////////////////////////////////////////////////////////
        // プロパティ

        // ステージ情報から算出したランク
        public int Rank
        {
            get
            {
                // Without loaded stage data the floor rank of 1 is reported.
                if (StageData == null)
                {
                    return 1;
                }

                // Rank is 1 plus one for each cleared stage flagged isRankUp, so two such cleared
                // stages give 3.
                int size = 1;

                foreach (var data in StageData.StageList)
                {
                    // ランクアップかつ、クリア済みだったらランクを加算
                    if (data.isRankUp && data.isCleared)
                        size++;
                }

                return size;
            }
        }

        // ステージ情報から算出したクリアしているステージ数
        public int ClearedStageNum
        {
            // Counts every cleared column, including the hidden extra stage that SetStage appends.
            get
            {
                // With no stage data no stage is cleared.
                if (StageData == null)
                {
                    return 0;
                }

                int num = 0;

                foreach (var data in StageData.StageList)
                {
                    if (data.isCleared)
                        num++;
                }

                return num;
            }
        }

        // -SH-:全体のスコア
        public int TotalScore { get; private set; }

        // -SH-:現在のステージ番号
        public int CurrentStage { get; private set; }

        // BGM音量
        public float BgmVolume { get; private set; }

        // SE再生
        public float SeVolume { get; private set; }

        // -SH-:ステージデータ
        public StageData StageData { get; private set; }

        // -SH-:現在の生物圏
        public SELECTED_AREA CurrentArea { get; set; }

        // 生物圏解放用データ
        public UnlockItemDataObject PaymentData { get; private set; }

        /// <summary>
        /// A new object is made in Awake; UnlockStage resets its LevelPoint and AreaOpenCounter.
        /// </summary>
        public ShanghaiStatus ShStatus { get; private set; }

        public MainNews MainNews { get; set; }

        /// <summary>
        /// Continue data decoded from the continue file. When it is null, WriteSaveData deletes
        /// that file instead of writing it.
        /// </summary>
        public Dictionary<string, object> ContinueJson { get; set; }

        //-------------------------------------------------------------------
        // UnityEvent
		private void Awake()
		{
			// A fresh status object is made on every wake, so its values start from the
			// ShanghaiStatus defaults.
			ShStatus = new ShanghaiStatus();

			//シーン開始時にステージマネージャーのインスタンスを生成
			if (stagemanager == null) {
				// The area last stored in PlayerPrefs decides which prefab and save file are
				// loaded when the scene starts.
				SELECTED_AREA area = PlayerPrefsManager.GetCurrentArea();
				SetStage (area);
			}
		}


		//-------------------------------------------------------------------
		// Public関数
		public void Init(StageData basedata, UnlockItemDataObject paymentdata)
		{
			// ステージ情報を元に初期化
			StageData = Instantiate(basedata) as StageData;

			// 開放条件データを元にインスタンスを生成
			PaymentData = Instantiate(paymentdata) as UnlockItemDataObject;

			// 初期化
			ReadFromFile();
		}

        // -SH-:現在のエリアを指定してセーブ変数構造体を > 変更 < 
        public void SetStage(SELECTED_AREA Key)
        {
            // CurrentArea is set first because ReadFromFile, called at the end, picks the save
            // file by it.
            CurrentArea = Key;

            if (stagemanager != null)
            {
                // The previous area's prefab is a child of this object, so the children are
                // destroyed before the new prefab is created.
                ObnedorTools.DestroyChildren(gameObject);
            }

            // プレハブを指定し、シーン生成
            stagemanager = ObnedorTools.CreateFromResourcePrefabInParent<StageManager>
                ("Prefabs/UI/StageSelect/" + dataName[Key], gameObject);

            // -SH-:ステージマネージャー内のデータから自インスタンスにデータをコピー
            StageData = Instantiate(stagemanager.stagedata) as StageData;

            // The last prefab column is cloned and appended as a hidden extra stage that starts
            // locked and never raises the rank.
            var PreFabColumn = StageData.StageList[StageData.StageList.Count - 1];
            StageData.StageList.Add(PreFabColumn.Clone() as StageDataColumn);

            int cnt = StageData.StageList.Count;

            // 増産した隠しX面を初期化
            StageData.StageList[cnt - 1].isLock = true;
            StageData.StageList[cnt - 1].isRankUp = false;
            // With 15 prefab stages cnt is 16, so the hidden stage is number 16 and its save keys
            // end in 16, such as stagetime16.
            StageData.StageList[cnt - 1].StageNum = cnt;

            // Saved progress is laid over the fresh copy, which also recomputes CurrentStage and
            // reloads the continue data.
            ReadFromFile();
        } // SetStage


        //-------------------------------------------------------------------
        /// <summary>
        /// セーブデータから読み込む.
        /// </summary>
        private void ReadFromFile()
        {
            Dictionary<string, object> reloadJson;

            // If the area has no save file, the prefab's default values stay as they are.
            string path = Application.persistentDataPath + saveDataPath[CurrentArea];
            if (File.Exists(path))
            {
                // バイナリ
                var text = readTextFromBinaryFile(path);

                // デコード
                reloadJson = MiniJSON.Json.Deserialize(text) as Dictionary<string, object>;

                // それぞれのデータを読み込み
                var levelData = reloadJson["stage_data"].ToSimpleDictionary();
                // Values are matched by stage number, not by list position. A key missing from the
                // file leaves that field at its prefab value, so files without freeplay keys still
                // load.
                foreach (StageDataColumn item in StageData.StageList)
                {
                    string key = string.Format("stagetime{0}",item.StageNum);
                    if (levelData.ContainsKey(key))
                        item.bestTime = levelData[key].ToInt();
                    
                    key = string.Format("stageclear{0}",item.StageNum);
                    if (levelData.ContainsKey(key))
                        item.isCleared = levelData[key].ToBool();
                    
                    key = string.Format("stagerank{0}",item.StageNum);
                    if (levelData.ContainsKey(key))
                        item.ClearedRank = levelData[key].ToInt();
                    
                    key = string.Format("stagescore{0}", item.StageNum);
                    if (levelData.ContainsKey(key))
                        item.bestScore = levelData[key].ToInt();
                    
                    key = string.Format("freeplay{0}", item.StageNum);
                    if (levelData.ContainsKey(key))
                        item.freePlay = levelData[key].ToInt();
                }//for

            }// if Exist SaveData.dat


            // 現在のステージ進捗を更新
            UpdateCurrentStage();

            // サーバー復帰データのロード
            path = Application.persistentDataPath + ContinueDataPath;

            // If the continue file is absent, ContinueJson keeps whatever value it already held.
            if (File.Exists(path))
            {
                // バイナリ
                var text = readTextFromBinaryFile(path);

                // デコード
                ContinueJson = MiniJSON.Json.Deserialize(text) as Dictionary<string, object>;
            }

        }// ReadFromFile


        /// <summary>
        /// セーブデータに保存を行う.
        /// </summary>
        public void WriteSaveData()
        {

            // Rewrites the current area's file in full from the in-memory list, then brings the
            // shared continue file in line.
            string path = Application.persistentDataPath + saveDataPath[CurrentArea];

            Dictionary<string, object> data = new Dictionary<string, object>();

            var levels = new Dictionary<string, object>();
            // Keys are built from StageNum, so stage numbers must be unique in the list; a
            // repeated number makes Add throw ArgumentException.
            foreach (var stagedata in StageData.StageList)
            {
                int sn = stagedata.StageNum;
                levels.Add("stagetime" + sn, stagedata.bestTime);
                levels.Add("stageclear" + sn, stagedata.isCleared);
                levels.Add("stagerank" + sn, stagedata.ClearedRank);
                levels.Add("stagescore" + sn, stagedata.bestScore);
                levels.Add("freeplay" + sn, stagedata.freePlay);

            }
            data.Add("stage_data", levels);

            data.Add("total_score", TotalScore);

            var json = MiniJSON.Json.Serialize(data);

            // バイナリファイルに書き込み
            writeBytesFromText(path, json);

            DeviceConsole.Log("-SH-:DataManager::WriteSaveData Update json : " + json);

            // コンティニュー用データに書き込み
            path = Application.persistentDataPath + ContinueDataPath;
            // A null ContinueJson means there is nothing to resume, so any stale continue file is
            // removed.
            if (ContinueJson != null)
            {
                json = MiniJSON.Json.Serialize(ContinueJson);
                writeBytesFromText(path, json);
            }
            else
            {
                // Continueやゲームオーバー、ステージクリアの直後だったケース。
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
		}// WriteSaveData

        /// <summary>
        /// savedata.datのマイグレーションデータの有無を確認
        /// </summary>
        /// <returns></returns>
        public bool IsExistOldSaveFile()
        {
            // Only checks that the legacy file is present, not whether it decodes.
            var path = Application.persistentDataPath + OldSaveDataPath;

            if( File.Exists( path ) )
            {
                return true;
            }    

            return false;
        }

        /// <summary>
        /// savedata.dat、マイグレーションデータ作成
        /// </summary>
        public void ExistingMigrationData( System.Action<int,int> callback )
        {
            DeviceConsole.Log("-SH-:DataManager::ExistingMigrationData Migration start.");

            var path = Application.persistentDataPath + OldSaveDataPath;

            // Without a legacy file the method returns before the upload starts, so the callback
            // is never invoked.
            if( !File.Exists( path ) )
            {
                return;
            }


            // バイナリ
            var text = readTextFromBinaryFile( path );

            // デコード
            Dictionary<string, object> reloadJson = MiniJSON.Json.Deserialize( text ) as Dictionary<string, object>;

            // それぞれのデータを読み込み
            Dictionary<string, object> levelData = reloadJson["stage_data"].ToSimpleDictionary();

            var tmpLevelData = new Dictionary<string, object>();

            DeviceConsole.Log("-SH-:DataManager::ExistingMigrationData Old data : " + text );

            int unlockedStageNum = 0;
            // それぞれのデータを初期化
            foreach (StageDataColumn item in StageData.StageList)
            {
                // Only stages numbered up to 105 come from the legacy save; the scan stops at the
                // first column above that number.
                if( item.StageNum > 105 )
                {
                    break;
                }

                // Every stage up to the first uncleared one needs a stageclear key in the old
                // file, or the indexer throws KeyNotFoundException.
                var isClear = levelData["stageclear" + item.StageNum].ToBool();
                if( !isClear )
                {
                    // Only an unbroken run of clears from the start of the list counts. If the
                    // first three listed stages are cleared and the fourth is not, the later
                    // stages are ignored and the count is 3.
                    break;
                }

                // Migrated stages keep only their cleared flag: time, score and free-play count
                // restart at 0, and rank is set to 1.
                tmpLevelData.Add( "stagetime" + item.StageNum, 0);
                tmpLevelData.Add( "stageclear" + item.StageNum, true );
                tmpLevelData.Add( "stagerank" + item.StageNum, 1 );
                tmpLevelData.Add( "stagescore" + item.StageNum, 0 );
                tmpLevelData.Add( "freeplay" + item.StageNum, 0 );

                unlockedStageNum++;
            }
            //for

            if( unlockedStageNum == 105 )
            {
                // Clearing all 105 legacy stages opens the next area by setting the shared status
                // counter to 1.
                var status = UserDataUtil.GetShanghaiStatus();
                status.AreaOpenCounter = 1;
            }

            DeviceConsole.Log("-SH-:Clear stage count : " + unlockedStageNum);

            var newData = new Dictionary<string, object>();
            newData.Add( "stage_data", tmpLevelData );
            newData.Add( "total_score", TotalScore );

            var newJson = MiniJSON.Json.Serialize( newData );

            // Migrated progress always goes to the first area's file, whatever CurrentArea is.
            // Stages outside the run get no keys, so they keep their prefab values when loaded.
            var newPath = Application.persistentDataPath + saveDataPath[ SELECTED_AREA.MOUSE ];

            // バイナリファイルに書き込み
            writeBytesFromText(newPath, newJson);

            // ReadFromFile reloads the file of CurrentArea, so the migrated data shows in memory
            // only when the first area is current.
            ReadFromFile();

            // The upload runs as a coroutine, so this method returns before the server has
            // received anything; the callback fires only at the end.
            StartCoroutine( SendStageInfo( unlockedStageNum, callback ) );

        }//ExistingMigrationData

        private IEnumerator SendStageInfo( int maxStage, System.Action<int,int> callback )
        {
            // The indicator stays up through all the uploads and is stopped when SendMainStatus
            // gets its response.
            Indicator.Show( null, null, 120f );

            DeviceConsole.Log("-SH-:DataManager::SendStageInfo Old data clear stage count : " + maxStage);

            // Stages are sent one at a time in ascending order, and each waits for its response
            // before the next is sent. With maxStage 0 nothing is sent and the main status follows
            // at once.
            for( int i = 1; i <= maxStage; ++i )
            {
                bool isFinish = false;
                bool isError = false;

                // Each stage is posted to area 1 with a fixed score of 1 and no free plays, not
                // with the legacy values.
                var param = new Dictionary<string, object>()
                {
                    {"area",  1},
                    {"stage", i},
                    {"score", 1},
                    {"freeplay", 0}
                };

                CommunicationUtil.StageInfo(
                    (result) =>
                    {
                        try
                        {
                            var stageInfo = new StageInfo( result );

                            isFinish = true;
                        }
                        catch( System.ArgumentException )
                        {
                            // The retry starts a fresh coroutine from stage 1, so stages the
                            // server already accepted are sent again.
                            PopupUtil.CommunicationError( result , true,
                                () => StartCoroutine( SendStageInfo( maxStage, callback ) ) );
                            isError = true;
                        }
                    },
                    method: "set",
                    param: CommunicationUtil.CreateParam( param ) );

                while( !isFinish && !isError )
                {
                    // Waits a frame at a time until the callback sets isFinish; if the request
                    // fails, this coroutine ends and the retry runs in a new one.
                    yield return new WaitForSeconds( 0 );
                }

                if( isError )
                {
                    yield break;
                }

            }// for

            // Clearing all 105 legacy stages also marks the area as cleared in PlayerPrefs.
            if( maxStage == 105 )
            {
                PlayerPrefsManager.SetClearedArea( true );
            }

            SendMainStatus( maxStage, callback );

      }// SendStageInfo

        private void SendMainStatus( int maxStage, System.Action<int,int> callback )
        {   
            var status = UserDataUtil.GetShanghaiStatus();
            var manager = UserDataUtil.GetDataManager();
            // The data manager from UserDataUtil is switched to the first area, which reloads the
            // migrated file.
            manager.SetStage( SELECTED_AREA.MOUSE );

            int crystalIndex = StageDataUtil.GetConstellationIndex( maxStage );
            DeviceConsole.Log("-SH-:DataManager.SendMainStatus Get crystal : " + crystalIndex);
            // Constellation index 4 is worth 5 crystals; any other index is worth its own value,
            // so index 2 gives 2.
            int getCrystalCnt = crystalIndex == 4 ? 5 : crystalIndex;

            // Both totals are absolute: the current crystals plus the award, and the current
            // pieces plus one per migrated stage. For example, 10 pieces and 30 stages send 40.
            var param = new Dictionary<string, object>()
            {
                {"crystal_free", status.CrystalCnt + getCrystalCnt},
                {"piece_crystal", status.CrystalPieceCnt + maxStage}
            };

            CommunicationUtil.MainStatus(

                (result) =>
                {
                    // The indicator is stopped before parsing, so an error popup and its retry run
                    // without it.
                    Indicator.Stop();

                    try
                    {
                        var mainStatus = new MainStatus( result );
                        status.SetMainStatus( mainStatus );
                    }
                    catch( System.ArgumentException )
                    {
                        // This retry repeats only the main-status request, not the stage uploads.
                        PopupUtil.CommunicationError( result, true,
                            () => SendMainStatus( maxStage, callback ) );
                        return;
                    }

                    // On success the caller receives the migrated stage count and the number of
                    // crystals awarded.
                    if( callback != null )
                    {
                        callback(maxStage,getCrystalCnt);
                    }
                },
                param: CommunicationUtil.CreateParam( param ) );
        }

        public void DeleteContinueFile()
        {
            var path = Application.persistentDataPath + ContinueDataPath;

            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Counts the same run of clears from the start as ExistingMigrationData, but writes and
        /// uploads nothing; returns 0 when the legacy file is missing.
        /// </summary>
        public int CalcOldDataClearStageCount()
        {
            DeviceConsole.Log("-SH-:Check old data clear stage start.");

            var path = Application.persistentDataPath + OldSaveDataPath;

            if (!File.Exists(path))
            {
                return 0;
            }

            var text = readTextFromBinaryFile(path);

            var reloadJson = MiniJSON.Json.Deserialize(text) as Dictionary<string, object>;

            var levelData = reloadJson["stage_data"].ToSimpleDictionary();

            int unlockedStageNum = 0;

            // それぞれのデータを初期化
            foreach (StageDataColumn item in StageData.StageList)
            {
                if (item.StageNum > 105)
                {
                    break;
                }

                // Needs the same stageclear keys as the migration scan, or the indexer throws.
                var isClear = levelData["stageclear" + item.StageNum].ToBool();
                if (!isClear)
                {
                    break;
                }

                unlockedStageNum++;
            }
            //for

            return unlockedStageNum;

        }//CalcOldDataClearStageCount()


        /// <summary>
        /// サーバー同期ステージ更新
        /// </summary>
        /// <param name="stage">ステージ</param>
        /// <param name="score">スコア</param>
        /// <param name="rank">ランク</param>
        public void WriteStageClear(int stage, int score, int rank)
        {
            // Updates every column whose StageNum matches. An unmatched stage number changes no
            // column, but the save is still rewritten.
            foreach( var stageColumn in StageData.StageList )
            {
                if( stageColumn.StageNum == stage )
                {

					// A negative best score marks a stage that was never scored (UnlockStage
					// writes -1), so the new score replaces it outright. Otherwise the higher
					// value is kept: a best of 300 and a new 250 keep 300.
					if( stageColumn.bestScore < 0 )
					{
						stageColumn.bestScore = score;
					}
					else
					{
						stageColumn.bestScore = Mathf.Max(stageColumn.bestScore, score);
					}

					// Rank is overwritten with the latest result, not kept at its best.
					stageColumn.ClearedRank = rank;

					// Area-clear flags are checked only on a stage's first clear; replays skip
					// this block.
					if( !stageColumn.isCleared )
					{
						stageColumn.isCleared = true;
                        var status = UserDataUtil.GetShanghaiStatus();
                        int crystalIndex = StageDataUtil.GetConstellationIndex( status.CurrentArea );
                        int areaOffset = status.CurrentArea == SELECTED_AREA.MOUSE ? Consts.EXTRA_MOUSE_AREA_STAGE_COUNT : 0;

                        // An area's last stage is number AREA_STAGE_COUNT, plus
                        // EXTRA_MOUSE_AREA_STAGE_COUNT in the first area.
                        bool isOpenLast = (stageColumn.StageNum == ( ( Consts.AREA_STAGE_COUNT + areaOffset ) ));
                        // Clearing an area's last stage raises the clear flag only when that area
                        // is the newest one opened: AreaOpenCounter counts the areas cleared before
                        // it, so 11 means the final area.
                        if( isOpenLast && crystalIndex == status.AreaOpenCounter )
                        {
                            if( status.AreaOpenCounter == 11 )
                            {
                                status.AllAreaClearFlg = true;
                            }
                            else
                            {
                                status.AreaClearFlg = true;
                            }
                        }
                    }

                }// if correct stage
            }//for

            // CurrentStage is recomputed before saving, although the save holds only the stage
            // list and the total score.
            UpdateCurrentStage();

			WriteSaveData();

		}//WriteStageClear()

		
		/// <summary>
		/// 救命キーによるステージの不正解放を未然に防ぐ
		/// </summary>
		public void UpdateStageLockState()
		{
			// 課金したときの一時データ用変数
			List<int> tempStageNumbers = new List<int>();
			
			// SERVER ITEMS
			foreach (UnlockItemData item in PaymentData.list)
			{
				// Only items that have been paid for contribute unlocked stage numbers.
				if (item.isPaymented)
				{
					tempStageNumbers.AddRange(item.lockStageNumbers);
				}
			}//foreach
			
			foreach (StageDataColumn item in StageData.StageList)
			{
				// Every stage not listed by a paid item is locked, including stages that were open
				// before. One purchase listing 3 and 4 leaves only stages 3 and 4 unlocked.
				item.isLock = !tempStageNumbers.Contains(item.StageNum);
			}
		}//UpdateStageLockState()


		/// <summary>
		/// 最終ステージナンバー
		/// </summary>
		public void UpdateCurrentStage(){

			// Finds the lowest-numbered stage that is neither cleared nor locked and marks it as
			// the only current stage.
			StageDataColumn data = null;

			foreach (StageDataColumn item in StageData.StageList)
			{
				// Every column's flag is reset first, so a stage cleared since the last call stops
				// being current.
				item.isCurrent = false;

				if (item.isCleared)
				{
					continue;
				}

				if (item.isLock)
				{
					continue;
				}

				if (data == null)
				{
					data = item;
				}
				else if (item.StageNum == Mathf.Min(item.StageNum, data.StageNum))
				{
					// When two columns share a StageNum, the later one wins, because the test also
					// holds when the numbers are equal.
					data = item;
				}
			}//foreach
			
			// 次のステージを直に更新
			if (data != null)
			{
				CurrentStage = data.StageNum;
				data.isCurrent = true;
			}
			else 
			{
				// -1 means every stage is cleared or locked. For example, stages 1 to 4 cleared
				// and stage 5 locked give -1.
				CurrentStage = -1;
			}
		}// UpdateCurrentStage


		/// <summary>
		/// バイナリファイルを読み込み
		/// </summary>
		/// <param name="path">Path.</param>
		public string readTextFromBinaryFileEX(string path)
		{
			// Public pass-through that behaves exactly like readTextFromBinaryFile.
			return readTextFromBinaryFile (path);
		}


		/// <summary>
		/// バイナリファイルに書き込み拡張
		/// </summary>
		/// <param name="path">Path.</param>
		/// <param name="texts">Texts.</param>
		public void writeBytesFromTextEX(string path, string texts)
		{
			writeBytesFromText (path, texts);
		}


		/// <summary>
		/// 収容バイナリファイルを読み込みます
		/// </summary>
		/// <returns>The text from binary file.</returns>
		/// <param name="path">Path.</param>
		public string readTextFromBinaryFile(string path)
		{
			if (File.Exists (path)) 
			{
				// ファイル読込
				FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read);
				// The whole file is read into memory at once; the layout expects at least the four
				// header bytes.
				byte[] bin = new byte[file.Length];
				file.Read(bin, 0, bin.Length);
				file.Close ();

				// データバージョンを比較
				int version = (bin[0] << 24) + (bin[1] << 16) + (bin[2] << 8) + bin[3];
				// The first four bytes are a big-endian version. The writer emits 01 00 00 00,
				// which reads back as 1 << 24 and so matches.
				if (version == DataManager.SaveDataVersion)
				{
					// バージョン情報を抜き出す
					byte[] tmp = new byte[bin.Length - 4];
					// The payload after the header is copied out and unscrambled before it is
					// decoded as UTF-16 text.
					System.Array.Copy(bin, 4, tmp, 0, tmp.Length);
					
					// デコード処理
					tmp = jamDecode(tmp);
					
					// 文字列に変換
					string decoded = Encoding.Unicode.GetString(tmp);
					
					return decoded;
				}
				
				// A file with a different version header yields null, as does a missing file.
				return null;
			}
			
			return null;
		}//readTextFromBinaryFile()


		/// <summary>
		/// 任意の文字列をバイナリ形式で書き込みます
		/// </summary>
		/// <param name="path">Path.</param>
		/// <param name="texts">Texts.</param>
		public void writeBytesFromText(string path, string texts)
		{
			// Text is stored as UTF-16 little-endian, two bytes per character, matching the
			// Encoding.Unicode used by the reader.
			byte[] tmp = Encoding.Unicode.GetBytes (texts);
			// The output holds the four-byte header plus the payload; scrambling does not change
			// the payload's length.
			byte[] bin = new byte[tmp.Length + 4];

			// エンコード
			tmp = jamEncode (tmp);

			// バージョンデータを付け足す
			bin [0] = (byte)((DataManager.SaveDataVersion >> 24) & 0xFF);
			// The header is written most significant byte first, the order in which
			// readTextFromBinaryFile puts it back together.
			bin [1] = (byte)((DataManager.SaveDataVersion >> 16) & 0xFF);
			bin [2] = (byte)((DataManager.SaveDataVersion >> 8) & 0xFF);
			bin [3] = (byte)(DataManager.SaveDataVersion & 0xFF);
			System.Array.Copy (tmp, 0, bin, 4, tmp.Length);

			// ファイルに書き込み
			FileStream file = new FileStream(path, FileMode.Create, FileAccess.Write);
			// FileMode.Create replaces any existing file, so each save rewrites the file
			// completely.
			file.Write(bin, 0, bin.Length);
			file.Close();
		}//writeBytesFromText()


		// 以下、Serializeそのままコピペ
		private const string JammerString = "JAMMER-KEY-PLACEHOLDER";



		/// <summary>
		/// jamEncode
		/// </summary>
		/// <param name="src">Source.</param>
		private byte[] jamEncode(byte[] src)
		{
			// Scrambles the buffer in place. Each byte is XORed with the key byte at its position
			// modulo the key length, then a counter is added that starts at 1 and grows by one per
			// byte.
			byte[] sa = System.Text.Encoding.ASCII.GetBytes(JammerString);
			int loop;
			int sc = 0;
			byte saddo = 1;
			
			for (loop = 0; loop < src.Length; loop++)
			{
				src[loop] ^= sa[sc];
				// Byte arithmetic wraps modulo 256, so 0xFF plus 2 stores 0x01.
				src[loop] += saddo;
				sc = (sc + 1) % sa.Length;
				// The counter is also a byte and wraps, so byte 255 gets 0 added and byte 256 gets
				// 1.
				saddo++;
			}
			
			return src;
		}//jamEncode()


		/// <summary>
		/// jamDecode
		/// </summary>
		/// <param name="src">Source.</param>
		private byte[] jamDecode(byte[] src)
		{
			byte[] sa = System.Text.Encoding.ASCII.GetBytes(JammerString);
			int loop;
			int sc = 0;
			byte saddo = 1;
			
			for (loop = 0; loop < src.Length; loop++)
			{
				// Undoes jamEncode in reverse order, subtracting the counter before the XOR. It
				// also works in place, and each byte must sit at the same position it had when
				// encoded.
				src[loop] -= saddo;
				src[loop] ^= sa[sc];
				sc = (sc + 1) % sa.Length;
				saddo++;
			}
			
			return src;
		}//jamDecode()

		/// <summary>
		/// 復帰用データ生成
		/// </summary>
		/// <returns>The restore save data dictionay.</returns>
		public Dictionary<string, object> CreateRestoreSaveDataDictionay()
		{
			var result = new Dictionary<string, object>();
			
			return result;
		}//CreateRestoreSaveDataDictionay

        /// <summary>
        /// Rewrites every area's save file to match the given 1-based area and stage, and sets the
        /// level points and area counter to fit. The in-memory StageData is not reloaded here.
        /// </summary>
        public void UnlockStage( int area, int stage )
        {
            // An area of zero or less only resets the counter and leaves the files untouched.
            if( area <= 0 )
            {
                ShStatus.AreaOpenCounter = 0;
                return;
            }

            // LevelPoint is rebuilt from scratch as the sum of the rank rewards over all areas.
            ShStatus.LevelPoint = 0;

            // 全生物圏のデータを調整
            for( int i = 1; i <= Consts.CHINESE_ZODIAC_COUNT; ++i )
            {
                // Area i maps to enum value 1 << (i - 1), so area 1 selects flag value 1 and gets
                // the extra stages below.
                var saveDataType = (SELECTED_AREA)( 1 << ( i - 1 ) );
                var path = Application.persistentDataPath + saveDataPath[ saveDataType ];

                var newData = new Dictionary<string, object>();

                var levels = new Dictionary<string, object>();

                var maxStage = Consts.AREA_STAGE_COUNT;

                if( i == 1 )
                {
                    maxStage += Consts.EXTRA_MOUSE_AREA_STAGE_COUNT;
                }
                int clearedStage = 0;
                // Areas before the target are fully cleared, the target area is cleared up to
                // stage, and later areas not at all. Area 3 with stage 5 fully clears areas 1 and
                // 2 and clears stages 1 to 5 of area 3.
                if( area > i )
                {
                    clearedStage = maxStage;
                }
                else if( area == i )
                {
                    clearedStage = stage;
                }

                int totalScore = 0;

                for( var stageIndex = 1; stageIndex <= maxStage; ++stageIndex )
                {
                    // Uncleared stages get rank 0 and score -1, the value WriteStageClear treats
                    // as never scored; cleared stages get rank 1 and score 1.
                    var rank = clearedStage < stageIndex ? 0 : 1;
                    var score = clearedStage < stageIndex ? -1 : 1;
                    var isCleared = clearedStage >= stageIndex;

                    // No freeplay key is written, so later loads keep whatever free-play count
                    // each column already has.
                    levels.Add( "stagetime" + stageIndex, 0 );
                    levels.Add( "stageclear" + stageIndex, isCleared );
                    levels.Add( "stagerank" + stageIndex, rank );
                    levels.Add( "stagescore" + stageIndex, score );

                    // Each stage adds the reward for its rank, including rank 0 for uncleared
                    // stages, and the area's total_score gets the same sum.
                    ShStatus.LevelPoint += Consts.EXPERIENCE_WITH_RANK_TABLE[ rank ];
                    totalScore += Consts.EXPERIENCE_WITH_RANK_TABLE[ rank ];
                }
                newData.Add( "stage_data" , levels );
                newData.Add( "total_score", totalScore );

                var newJson = MiniJSON.Json.Serialize(newData);

                DeviceConsole.Log("-SH-:DataManager::UnlockStage Area " + i + " Json : " + newJson );

                writeBytesFromText(path, newJson);
            }

            // The counter holds the number of fully cleared areas: area 3 gives 2, raised to 3
            // when stage equals that area's full stage count.
            ShStatus.AreaOpenCounter = area - 1;

            var tmpMaxStage = Consts.AREA_STAGE_COUNT;

            if( area == 1 )
            {
                tmpMaxStage += Consts.EXTRA_MOUSE_AREA_STAGE_COUNT;
            }

            if( stage == tmpMaxStage )
            {
                ShStatus.AreaOpenCounter++;
            }

        }//UnlockStage()	

        /// <summary>
        /// セーブデータ消し
        /// </summary>
        public void DeleteLocalStageFiles(){

			// Deletes the file for each area flag from 1 << 0 up to 1 << (CHINESE_ZODIAC_COUNT -
			// 1); each of those values needs a saveDataPath entry.
			for (int stageIndex = 0; stageIndex < Consts.CHINESE_ZODIAC_COUNT; stageIndex++) 
			{
				var saveDataType = (SELECTED_AREA)(1 << stageIndex);
				DeleteLocalStageFile (saveDataType);
			}

		}//DeleteLocalStageFiles()


        public void DeleteLocalStageFile( SELECTED_AREA areaType )
        {
            var path = Application.persistentDataPath + saveDataPath[ areaType ];

            if( File.Exists( path ) )
            {
                File.Delete( path );
            }
        }

        public void UpdateStageInfo( StageInfo stageInfo )
        {
            // Server area numbers are 1-based and map to enum flags, so area 2 becomes 1 << 1.
            var stageArea = (SELECTED_AREA)( 1 << ( stageInfo.Area -1 ) );

            // Loads that area's prefab and save file so its list can be overwritten with the
            // server's view.
            SetStage( stageArea );

            var localStageData = StageData.StageList;
            var unlockedData = stageInfo.StageDataList;

            DeviceConsole.Log("-SH-:DataManager::UpdateStageInfo() Clear stage count : " + unlockedData.Count );

            for( int i = 0; i < localStageData.Count ; ++i )
            {
                // Server entries match local columns by list position, not stage number. A
                // position past the end of the server list, or one with score 0, is treated as
                // uncleared and reset with placeholder data.
                if( unlockedData.Count <= i || unlockedData[i].score == 0 )
                {
                    var data = new StageInfo.StageData(-1, 0, 0);

                    // The column right after the last server entry is flagged current, so 10
                    // server entries mark index 10, the eleventh column.
                    if( unlockedData.Count == i )
                    {
                        localStageData[i].isCurrent = true;
                    }

                    localStageData[i].isCleared = false;

                    localStageData[i].UpdateStageInfo( data );

                }
                else
                {
                    var serverStageData = unlockedData[i];

                    localStageData[i].isCleared = true;

                    localStageData[i].UpdateStageInfo( serverStageData );
                }
            }//for

            // Saves under the server's area, because SetStage made it the CurrentArea.
            WriteSaveData();

            var status = UserDataUtil.GetShanghaiStatus();
            // Switches back to the area the player's status is on, reloading that area's prefab
            // and save file.
            SetStage( status.CurrentArea );
        }

    } // class

} // namespace
