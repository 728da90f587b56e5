/*
 * Keeps the player's present history, filled either from a server response or from a local file.
 * SetData turns numbered JSON entries into History records. ReadData loads the saved file through
 * the data manager and feeds it to SetData. WriteData serializes the list back in the same
 * numbered shape, so a write followed by a read rebuilds the same records.
 */
using System.Collections.Generic;
using System.IO;
using MiniJSON;
using UnityEngine;

namespace Obnedor
{
	public class PresentHistory : ApiDataBase
	{
		/// <summary>
		/// A file of its own: PresentList keeps the present list in present_data.dat.
		/// </summary>
		private readonly string SAVE_DATA_PATH = Application.persistentDataPath + "/present_history.dat";


		public class History
		{
			public int id;
			public string date;
			public string message;
			public string itemType;
			public string itemId;
			public int quantity;
		}
		
		
		public List<History> PresentHistoryList { get; private set; }
		
		
		public PresentHistory()
		{
			PresentHistoryList = new List<History>();
		}

		public PresentHistory(MFRequestData requestData)
			: base(requestData)
		{
			PresentHistoryList = new List<History>();
			SetData(data);
		}

		/// <summary>
		/// Appends to the current list without clearing it, reading keys "0" up to Count-1 in
		/// order.
		/// </summary>
		public void SetData(Dictionary<string, object> data)
		{
			for (int i = 0; i < data.Count; i++)
			{
				var childData = ObnedorTools.ToSimpleDictionary(data[i.ToString()]);

				PresentHistoryList.Add(new History()
				{
					id = ObnedorTools.ToInt(childData["id"]),
					date = childData["date"].ToString(),
					message = childData["message"].ToString(),
					itemType = childData["item_type"].ToString(),
					itemId = childData["item_id"].ToString(),
					quantity = ObnedorTools.ToInt(childData["quantity"])
				});
			}
		}

		public bool ReadData()
		{
			// A missing file is not an error: the list stays as it was, and false tells the caller
			// nothing was loaded.
			if (File.Exists(SAVE_DATA_PATH) == false)
			{
				return false;
			}

			var dm = UserDataUtil.GetDataManager();
			var dataFromFile = dm.readTextFromBinaryFile(SAVE_DATA_PATH);

			var data = Json.Deserialize(dataFromFile) as Dictionary<string, object>;

			SetData(data);

			return true;
		}

		public void WriteData()
		{
			var dicJSON = new Dictionary<string, object>();
			// Keys use the list index and the same field names SetData reads, including item_type
			// and item_id.
			for (int i = 0; i < PresentHistoryList.Count; ++i)
			{
				dicJSON.Add(i.ToString(), new Dictionary<string, object>() {
						{ "id", PresentHistoryList[i].id },
						{ "date", PresentHistoryList[i].date },
						{ "message", PresentHistoryList[i].message },
						{ "item_type", PresentHistoryList[i].itemType },
						{ "item_id", PresentHistoryList[i].itemId },
						{ "quantity", PresentHistoryList[i].quantity }
					});
			}
			
			string textToWrite = MiniJSON.Json.Serialize(dicJSON);
			var dm = UserDataUtil.GetDataManager();
			dm.writeBytesFromText(SAVE_DATA_PATH, textToWrite);
		}
	}
}
