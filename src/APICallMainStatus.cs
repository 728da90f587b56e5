/*
 * Sends the main_status request carrying a queue list and the serialized local save data. Call
 * resets RequestErrorType, then builds the parameter string by appending the queue first and the
 * save data second. It runs the request coroutine to completion and copies the resulting error
 * type back, so a caller that yields on Call can inspect it afterward. ParseJSON reads a response
 * dictionary, checks the daily wing gain and logs each consume_queue entry whose status is not
 * 2000.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Obnedor;

////////////////////////////////////////////////////////////////
/*
	メインステータスのための通信
	メインステータス更新＋ 溜まっているキューの送信

*/
////////////////////////////////////////////////////////////////

public class APICallMainStatus :APICall {
	//	error status 
	public MFRequestErrorType RequestErrorType = MFRequestErrorType.Non;

	/// <summary>
	/// API送信用Queueをパラメータに連結させる
	/// 現在は空のリストが送られる
	/// </summary>
	/// <returns>Queueを付加した後のWeb送信用パラメータ</returns>
	/// <param name="parm_string">元のWeb送信用パラメータ</param>
	protected string AddQueueParam(string parm_string){
		List<Dictionary<string, object>> queueList = new List<Dictionary<string, object>>();
		
		// The list is serialized to JSON and URL-escaped so it travels as a single form value;
		// with an empty input the result begins with '&queue='.
		parm_string += "&queue=" + WWW.EscapeURL(MiniJSON.Json.Serialize(queueList));
		
		return parm_string;
	}
	
	/// <summary>
	/// ローカルデータをWeb送信用パラメータに連結させる
	/// </summary>
	/// <returns>ローカルデータを付加した後のWeb送信用パラメータ</returns>
	/// <param name="parm_string">元のWeb送信用パラメータ</param>
	protected string AddSaveDataParam(string parm_string){
		// The restore dictionary from the cached DataManager is serialized and escaped the same
		// way as the queue.
		return parm_string + "&savedata=" + WWW.EscapeURL( MiniJSON.Json.Serialize(dataManager.CreateRestoreSaveDataDictionay()) );
	}
	
	/// <summary>
	/// 通信の流れをコントロールする
	/// </summary>
	/// <returns>The call.</returns>
	public override IEnumerator Call(){
		//	Initialize
		MFRequest req = MFRequest.AttachRequest(gameObject);
		// This is the same set as the inherited NetworkError mask; these failures skip the
		// request's automatic reaction and are reported only through RequestErrorType.
		req.ignoreAutoReactionErrorType = MFRequestErrorType.Http|
			MFRequestErrorType.SunServer|
				MFRequestErrorType.InvalidJSON|
				MFRequestErrorType.NotConnect;
		// The error type is reset on every call so an error from an earlier run does not block or
		// leak into this one.
		RequestErrorType = MFRequestErrorType.Non;
		
		//	Make Parameter
		string param = string.Empty;
		param = AddQueueParam(param);
		// The resulting shape is '&queue=...&savedata=...', built from an empty start.
		param = AddSaveDataParam(param);
		
		//	Request Loop
		if(RequestErrorType==MFRequestErrorType.Non){
			// Waits for the request to finish, so errorType is read only after the response is
			// complete.
			yield return StartCoroutine(req.StartRequest("main_status",param,MFRequest.ConnectionMode.Normal));
			RequestErrorType = req.requestData.errorType;
		}
	}
	
	/// <summary>
	/// データを取得後、情報を解析する
	/// </summary>
	/// <returns>The JS.</returns>
	/// <param name="dictionary">Dictionary.</param>
	protected IEnumerator ParseJSON(Dictionary<string,object> dictionary){
		bool bQueueError = false;
		// A null response ends the coroutine without checking anything.
		if(dictionary == null)yield break;
		
		//	Check Daily Wing
		int gain_daily_wing = dictionary.ContainsKey( "gain_daily_wing" ) ? ObnedorTools.ToInt( dictionary["gain_daily_wing"] ) : 0;
		if( gain_daily_wing!=0 ){
			string gDate = string.Empty;
			if( dictionary.ContainsKey( "last_charge_time") ){
				gDate = dictionary["last_charge_time"].ToString();
			}
		}
		
		//	Quest Progress Failed
		if(dictionary.ContainsKey("consume_queue")){
			Dictionary<string,object> dic = ObnedorTools.ToSimpleDictionary(dictionary["consume_queue"]);
			if(dic!=null){
				foreach( KeyValuePair<string,object> pair in dic ){
					string status_code = pair.Value.ToString();
					// Each entry whose value is not the string 2000 is logged together with its
					// key.
					if( status_code!="2000" ){
						Debug.Log("QueueError : "+status_code+" , "+pair.Key);
						bQueueError = true;
					}
				}
			}
		}
	}
}
