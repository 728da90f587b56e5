/*
 * Static helpers for testing. Some push changed player values (crystals, crystal pieces, ex_point)
 * to the server through CommunicationUtil.MainStatus and store the returned MainStatus in the
 * local ShanghaiStatus. Others reset or unlock local stage data, build fake present and shop data,
 * send a stage clear, or overwrite a request's error fields. The server calls share one pattern:
 * show the indicator, send, parse the reply, offer a retry popup when parsing throws
 * ArgumentException, then stop the indicator.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Obnedor;
namespace Renvotor{
public sealed class DebugTool
{
	public static bool REVERSE_USE_PIECE = false;
	public static void AddCrystal (int count) {
		Indicator.Show(null, null, 120f);
		Dictionary<string, object> param = new Dictionary<string, object>(); 
		ShanghaiStatus shanghaiStatus = UserDataUtil.GetShanghaiStatus();
		// The server receives a total, not a delta: a CrystalCnt of 10 with a count of 5 sends 15.
		param.Add("crystal_free",(shanghaiStatus.CrystalCnt+ count));
		CommunicationUtil.MainStatus((MFRequestData result)=>{
			try {
				MainStatus mainStatus = new MainStatus(result);
				shanghaiStatus.SetMainStatus(mainStatus);
			}catch(ArgumentException) {
				PopupUtil.CommunicationError(result,true,()=>{
					AddCrystal(count);
				});
			}
			// Reached on success and after the error popup is shown, so the indicator stops either
			// way.
			Indicator.Stop();
		},CommunicationUtil.CreateParam(param));
	}
	public static void AddCrystalPiece (int count) {
		Indicator.Show(null, null, 120f);
		Dictionary<string, object> param = new Dictionary<string, object>();
		ShanghaiStatus shanghaiStatus = UserDataUtil.GetShanghaiStatus();
		param.Add("piece_crystal", shanghaiStatus.CrystalPieceCnt+count);
		CommunicationUtil.MainStatus((MFRequestData result)=>{
			try {
				MainStatus mainStatus = new MainStatus(result);
				shanghaiStatus.SetMainStatus(mainStatus);
			}catch (ArgumentException) {
				PopupUtil.CommunicationError(result,true,()=>{
					AddCrystalPiece(count);
				});
			}
			Indicator.Stop();
		},CommunicationUtil.CreateParam(param));
	}
	public static bool IS_COMMUNICATION = true;
	public static void ResetStageData() {
		DataManager dm = UserDataUtil.GetDataManager();
		ShanghaiStatus shanghaiStatus = UserDataUtil.GetShanghaiStatus();
		// Local stage files go first, then the in-memory status is reinitialised.
		dm.DeleteLocalStageFiles();
		shanghaiStatus.Init();
	}
	public static void UnlockStage (int area, int stage) {
		// Only the upper bound of area is checked: 12 passes and 13 throws, while stage is passed
		// through unchecked. The indicator is stopped before throwing.
		if (area > Consts.CHINESE_ZODIAC_COUNT) {
			Indicator.Stop();
			throw new ArgumentException();
		}	
		DataManager dm = UserDataUtil.GetDataManager();
		dm.UnlockStage(area, stage);
	}
	private static void SendMainStatus() {
		ShanghaiStatus shanghaiStatus = UserDataUtil.GetShanghaiStatus();
		Dictionary<string, object> param = new Dictionary<string, object>();
		// Sends the current LevelPoint as ex_point; a failed parse retries the whole send.
		param.Add("ex_point", shanghaiStatus.LevelPoint);
		CommunicationUtil.MainStatus((MFRequestData result)=>{
			try {
				MainStatus mainStatus = new MainStatus(result);
				shanghaiStatus.SetMainStatus(mainStatus);
			}catch (ArgumentException) {
				PopupUtil.CommunicationError(result,true,()=>{
					SendMainStatus();
				});
			}
			Indicator.Stop();
		},CommunicationUtil.CreateParam(param));
	}
	public static Dictionary<string,object> CreateDummyPresentHistory () {
		Dictionary<string,object> presents = new Dictionary<string,object>();
		Dictionary<string,object> present;
		// Integer Range excludes 10, so there are 1–9 entries, keyed by item_id strings "0"
		// upward; quantity is boxed as long.
		int max = UnityEngine.Random.Range(1, 10);
		for (int i = 0; i < max; i++) {
			present = new Dictionary<string,object>();
			present["id"] = i;
			present["date"] = "20140707103020";
			present["message"] = "テスト用メッセージ " + i;
			present["item_type"] = "item type";
			present["item_id"] = i.ToString();
			present["quantity"] = (long)UnityEngine.Random.Range(1, 10);
			presents.Add(present["item_id"] as string, present);
		}
		return presents;
	}
	public static ShopList CreateDummShopDataList () {
		ShopList shopData = new ShopList();
		Dictionary<string,object> dummyShopDataList = new Dictionary<string,object>();
		// Five entries keyed "0"–"4", with every value stored as a string before being handed to
		// SetData.
		dummyShopDataList.Add("0", new Dictionary<string,object>(){
			{"item_id","1"},
			{"item_type","100"},
			{"product_id","0"},
			{"display","1"},
			{"link_item_id","100"},
			{"crystalnum","1"}
		});
		dummyShopDataList.Add("1", new Dictionary<string,object>(){
			{"item_id","2"},
			{"item_type","100"},
			{"product_id","0"},
			{"display","1"},
			{"link_item_id","100"},
			{"crystalnum","8"}
		});
		dummyShopDataList.Add("2",new Dictionary<string,object>(){
			{"item_id","3"},
			{"item_type","100"},
			{"product_id","0"},
			{"display","1"},
			{"link_item_id","100"},
			{"crystalnum","8"}
		});
		dummyShopDataList.Add("3",new Dictionary<string,object>(){
			{"item_id","4"},
			{"item_type","100"},
			{"product_id","0"},
			{"display","1"},
			{"link_item_id","100"},
			{"crystalnum","20"}
		});
		dummyShopDataList.Add("4",new Dictionary<string,object>(){
			{"item_id","5"},
			{"item_type","100"},
			{"product_id","0"},
			{"display","1"},
			{"link_item_id","100"},
			{"crystalnum","20"}
		});
		shopData.SetData(dummyShopDataList);
		return shopData;
	}
	public static void SendStageClear (int area,int stage) {		
		Dictionary<string, object> info = new Dictionary<string, object>();
		info.Add("area", area);
		info.Add("stage", stage);
		info.Add("score", 1);
		info.Add("freeplay", 1);

		List<Dictionary<string, object>> param = CommunicationUtil.CreateParam(info);

		// The response is ignored, so a failed send goes unreported.
		CommunicationUtil.StageInfo((MFRequestData result)=>{
			return;
		},"set",param);
		
	}
	public static void CommunicationError (ref MFRequestData requestData) {
		MFRequestErrorType[] errorTypes = new MFRequestErrorType[]{MFRequestErrorType.Non,MFRequestErrorType.Http,MFRequestErrorType.SunServer,MFRequestErrorType.AppVersion,MFRequestErrorType.ResourceVersion
		,MFRequestErrorType.InvalidJSON, MFRequestErrorType.Abort, MFRequestErrorType.Maintenance, MFRequestErrorType.NotConnect, MFRequestErrorType.TimeOut};
		// Index 0 is MFRequestErrorType.Non; the response code and null data are written to the
		// caller's request data.
		requestData.errorType = errorTypes[0];
		requestData.responseCode = new MFResponseCode("2001");
		requestData.data = null;

	}
}
}
