/*
 * Parses a server response into a list of present campaigns. The inherited data dictionary is
 * passed to SetData, which turns each numbered entry into a PresentCampaign with string fields and
 * an integer enable flag.
 */
using System.Collections.Generic;

namespace Obnedor
{
	public class PresentCampaignlist : ApiDataBase
	{
		public class PresentCampaign
		{
			public string CampaignId;
			public string CampaignName;
			public string CampaignImage;
			public int EnableFlg;
			public string RegistTime;
			public string StartTime;
			public string EndTime;
		}

		public List<PresentCampaign> PresentCampaigns { get; private set; }


		public PresentCampaignlist(MFRequestData requestData)
			: base(requestData)
		{
			PresentCampaigns = new List<PresentCampaign>();
			SetData(data);
		}

		public void	SetData(Dictionary<string, object> data) 
		{
			// Entries are read by keys "0" to Count-1, so a gap in that numbering makes the lookup
			// throw instead of skipping the entry.
			for( int i = 0; i < data.Count; i++ )
			{
				var childData = ObnedorTools.ToSimpleDictionary( data[i.ToString()] );

				PresentCampaigns.Add( new PresentCampaign()
				{
					CampaignId = childData[ "campaign_id" ].ToString(),
					CampaignName = childData[ "campaign_name" ].ToString(),
					CampaignImage = childData[ "campaign_image" ].ToString(),
					EnableFlg = ObnedorTools.ToInt( childData[ "enable_flg"]	),
					RegistTime =  childData[ "regist_time"].ToString() ,
					StartTime = childData[ "start_time"].ToString() ,
					EndTime = childData[ "end_time"].ToString()
				});
			}
		}

	}
}
