/*
 * Holds the player's received presents and mirrors them to a local save file. Data comes from a
 * server response or from ReadData, which parses the file, drops presents whose end time has
 * passed and rewrites the file. Remove and CheckExpired both write the file straight after
 * changing the list, so the file matches the list after each of those changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MiniJSON;
using UnityEngine;

namespace Obnedor
{
	public class PresentList : ApiDataBase
	{
		private readonly string SAVE_DATA_PATH = Application.persistentDataPath + "/present_data.dat";


		public class PresentData
		{
			public string presentId;
			public string itemId;
			public string itemType;
			public string quantity;
			public string subject;
			public string message;
			public string registTime;
			public string endTime;
			public int isReceived;

			public void Init() 
			{
				presentId = itemId = itemType = quantity = subject = message = registTime = endTime = string.Empty;
			}
		}
		
		
		public List<PresentData> PresentDatas { get; private set; }
		
		public PresentList()
		{
			PresentDatas = new List<PresentData>();
		}

		public PresentList(MFRequestData requestData)
			: base(requestData)
		{
			PresentDatas = new List<PresentData>();
			SetData(data);
		}

		public void SetData(Dictionary<string, object> data)
		{
			for (int i = 0; i < data.Count; i++)
			{
				var childData = ObnedorTools.ToSimpleDictionary(data[i.ToString()]);
				
				// Files or responses without is_received still load, and the flag then defaults to
				// 0.
				PresentDatas.Add(new PresentData()
				{
					presentId = childData["present_id"].ToString(),
					itemId = childData["item_id"].ToString(),
					itemType = childData["item_type"].ToString(),
					quantity = childData["quantity"].ToString(),
					subject = childData["subject"].ToString(),
					message = childData["message"].ToString(),
					registTime = childData["regist_time"].ToString(),
					endTime = childData["end_time"].ToString(),
					isReceived = childData.ContainsKey("is_received") ? ObnedorTools.ToInt(childData["is_received"]) : 0
				});
			}			
		}

		public bool ReadData()
		{
			if (File.Exists(SAVE_DATA_PATH) == false)
			{
				return false;
			}

			var dm = UserDataUtil.GetDataManager();
			var dataFromFile = dm.readTextFromBinaryFile(SAVE_DATA_PATH);

			var data = Json.Deserialize(dataFromFile) as Dictionary<string, object>;

			SetData(data);
			// Expiry runs after loading, so presents saved earlier that have since expired are
			// pruned on every read.
			CheckExpired();

			return true;
		}

		private void CheckExpired()
		{
			var commonManager = CommonManager.GetInstance();
			DateTime now = commonManager.CurrentTimeManager.DateTime;
			
			for( int i=0; i<PresentDatas.Count; ++i )
			{
				// Presents with no end time never expire.
				if( string.IsNullOrEmpty( PresentDatas[i].endTime ) == true )
				{
					continue;
				}
				
				DateTime endTime = PresentUtil.ConvertToDateTime( PresentDatas[i].endTime );

				// A present expires at its end time exactly, not only after it.
				if( now >= endTime )
				{
					PresentDatas.Remove( PresentDatas[i] );
					// Removing shifts later items down one slot, so the index steps back to check
					// the item now at i; e.g. removing item 2 of 5 moves item 3 into slot 2.
					--i;
				}
			}
			
			// Writes even when nothing was removed.
			WriteData();
		}
	
		public void WriteData()
		{
			var dicJSON = new Dictionary<string, object>();
			for (int i = 0; i < PresentDatas.Count; ++i)
			{
				dicJSON.Add(i.ToString(), new Dictionary<string, object>() {
						{ "present_id", PresentDatas[i].presentId },
						{ "item_id", PresentDatas[i].itemId },
						{ "item_type", PresentDatas[i].itemType },
						{ "quantity", PresentDatas[i].quantity },
						{ "subject", PresentDatas[i].subject },
						{ "message", PresentDatas[i].message },
						{ "regist_time", PresentDatas[i].registTime },
						{ "end_time", PresentDatas[i].endTime },
						{ "is_received", PresentDatas[i].isReceived },
					});
			}
			
			string textToWrite = MiniJSON.Json.Serialize(dicJSON);
			var dm = UserDataUtil.GetDataManager();
			dm.writeBytesFromText(SAVE_DATA_PATH, textToWrite);
		}
		
		public void Remove(PresentData data)
		{
			// Changes are saved at once; a present not in the list leaves the list unchanged but
			// still rewrites the file.
			PresentDatas.Remove(data);
			
			WriteData();
		}
	}
}
