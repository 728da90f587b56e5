/*
 * Parses a ranking response into a title plus best score, best round and best ranking; every key
 * must be present or the lookup in SetData throws.
 */
using System.Collections.Generic;

namespace Obnedor
{
	public class Ranking : ApiDataBase
	{
		public string Title { get; private set; }
		public int BestScore { get; private set; }
		public int BestRound { get; private set; }
		public int BestRanking { get; private set; }


		public Ranking()
		{
		}

		public Ranking(MFRequestData requestData)
			: base(requestData)
		{
			SetData(data);
		}

		public void SetData(Dictionary<string, object> data)
		{
			Title = data["title"].ToString();
			BestScore = ObnedorTools.ToInt(data["best_score"]);
			BestRound = ObnedorTools.ToInt(data["best_round"]);
			BestRanking = ObnedorTools.ToInt(data["best_ranking"]);
		}
	}	
}
