/*
 * Parses a stage info response into an area number and a list of per-stage score, free play and
 * purchase values, in the order of the numbered keys under "stage".
 */
using System.Collections.Generic;

namespace Obnedor
{
	public class StageInfo : ApiDataBase
	{
		public struct StageData
		{
			public int score;
			public int freePlay;
			public int purchased;

			public StageData(int score, int freePlay, int purchased)
			{
				this.score = score;
				this.freePlay = freePlay;
				this.purchased = purchased;
			}
		}


		public int Area { get; private set; }
		public List<StageData> StageDataList { get; private set; }


		public StageInfo()
		{
			StageDataList = new List<StageData>();
		}

		public StageInfo(MFRequestData requestData)
			: base(requestData)
		{
			StageDataList = new List<StageData>();
			SetData(data);
		}

		public void SetData(Dictionary<string, object> data)
		{
			Area = ObnedorTools.ToInt(data["area"]);

			var stageDatas = ObnedorTools.ToSimpleDictionary(data["stage"]);

			// Stages are read by index keys "0" up to Count-1, so the list order follows those
			// numbers, not the dictionary's enumeration order.
			for (int stageCount = 0; stageCount < stageDatas.Count; ++stageCount)
			{
				var stageData = ObnedorTools.ToSimpleDictionary(stageDatas[stageCount.ToString()]);

				int score = ObnedorTools.ToInt(stageData["score"]);
				int freePlay = ObnedorTools.ToInt(stageData["freeplay"]);
				int purchased = ObnedorTools.ToInt(stageData["purchased"]);

				StageDataList.Add(new StageData(score, freePlay, purchased));
			}
		}
	}

}
