/*
 * Loads a local save file of per-stage scores and clear flags, total score, sound settings and
 * payment flags. The constructor tries ReadData and ignores any exception, so a missing or
 * unreadable file leaves the lists empty and the numbers at zero.
 */
using System.Collections.Generic;
using System.IO;
using MiniJSON;

namespace Obnedor
{
	public class SaveData
	{
		public class StageData
		{
			public int score;
			public bool clear;
		}

		private const int MAX_STAGE_COUNT = 105;

		public List<StageData> StageDatas { get; private set; }
		public int TotalScore { get; private set; }
		public int Bgm { get; private set; }
		public int Se { get; private set; }
		public List<bool> Payments { get; private set; }


		private readonly string SAVE_DATA_PATH = UnityEngine.Application.persistentDataPath + "/savedata.dat";

		public SaveData()
		{
			StageDatas = new List<StageData>();
			Payments = new List<bool>();

			try
			{
				ReadData();
			}
			catch (System.Exception)
			{
			}
		}

		public void SetData(Dictionary<string, object> data)
		{
			var dataSource = ObnedorTools.ToSimpleDictionary(data["stage_data"]);
			// Stage keys are numbered from 1, so list index 0 holds stagescore1 and stageclear1,
			// up to 105 entries.
			for (int i = 1; i <= MAX_STAGE_COUNT; ++i)
			{
				StageDatas.Add(new StageData()
				{
					score = ObnedorTools.ToInt(dataSource["stagescore" + i]),
					clear = ObnedorTools.ToBool(dataSource["stageclear" + i])
				});
			}

			TotalScore = ObnedorTools.ToInt(data["total_score"]);
			Bgm = ObnedorTools.ToInt(data["bgm"]);
			Se = ObnedorTools.ToInt(data["se"]);

			var dataPayments = ObnedorTools.ToSimpleDictionary(data["payment"]);
			for (int i = 1; i <= dataPayments.Count; ++i)
			{
				// D3 pads the number to three digits, e.g. i = 7 gives a key ending in stage007.
				string key = string.Format("unlock_jp.co.obtazo.shanghai.stage{0:D3}", i);

				Payments.Add(ObnedorTools.ToBool(dataPayments[key]));
			}
		}

		public void ReadData()
		{
			if (File.Exists(SAVE_DATA_PATH) == false)
			{
				throw new System.Exception();
			}

			var dm = UserDataUtil.GetDataManager();
			var dataFromFile = dm.readTextFromBinaryFile(SAVE_DATA_PATH);

			var data = Json.Deserialize(dataFromFile) as Dictionary<string, object>;

			SetData(data);
		}

		public int GetCurrentStage()
		{
			int stage = 0;

			// Counts stages from the start up to the first with score -1, so scores 100, 80, -1,
			// 50 give 2.
			for (int i = 0; i < StageDatas.Count; ++i)
			{
				//スコアが-1の場合はクリアしていないステージ
				if (StageDatas[i].score == -1)
				{
					break;
				}
				
				stage++;
			}
			
			return stage;
		}
	}
}
