/*
 * Wraps the game's server API calls in fire-and-forget methods. Each endpoint method creates a
 * fresh GameObject carrying a CommunicationUtil component, builds a query-string fragment, and
 * runs the Communication coroutine on that object. The coroutine attaches an MFRequest, waits for
 * it, passes requestData to the callback, then destroys the object. Helpers turn a dictionary into
 * a list of type/value entries, map error types to localized messages, and print JSON dictionaries
 * as indented text. CallGetMainStatus wraps MainStatus with a static busy flag, a loading
 * indicator and a retry popup, and stores the parsed result in the shared status object.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using MiniJSON;

namespace Obnedor
{
	/// <summary>
	/// A MonoBehaviour so that it can run coroutines; the static methods never reuse an instance
	/// and create one per request instead.
	/// </summary>
	public sealed class CommunicationUtil : MonoBehaviour
	{
		/// <summary>
		/// Shared by all callers of CallGetMainStatus. True means no main-status request is in
		/// flight; it is cleared on entry and set again inside the response callback.
		/// </summary>
		static bool isFinishedCommunication = true;
		
		/// <summary>
		/// Turns each pair into its own {"type": key, "value": value} entry, in dictionary
		/// enumeration order. For example, {"a":1,"b":2} becomes
		/// [{type:a,value:1},{type:b,value:2}], and an empty input gives an empty list. The result
		/// has the shape that MainStatus, StageInfo and StageRestore accept as param.
		/// </summary>
		public static List<Dictionary<string,object>> CreateParam( Dictionary<string,object> param )
		{
			List<Dictionary<string,object>> JasonData = new List<Dictionary<string,object>>();
			
			foreach( KeyValuePair<string, object> pair in param )
			{
				var data = new Dictionary<string, object>();
				
				data.Add( "type" , pair.Key );
				data.Add( "value", pair.Value );
				
				JasonData.Add( data );
			}
			
			return JasonData;
		}
		
		/// <summary>
		/// Several network-level failures share one message. Any type without a case, including the
		/// default branch, returns an empty string.
		/// </summary>
		public static string GetErrorMessage( MFRequestErrorType type )
		{
			string str = string.Empty;
			switch( type )
			{
			case MFRequestErrorType.Http:
			case MFRequestErrorType.SunServer:
			case MFRequestErrorType.NotConnect:
				str = Localization.Get( "error_network_connection" );
				break;
				
			case MFRequestErrorType.Maintenance:
				str = Localization.Get( "error_maintenance" );
				break;
				
			case MFRequestErrorType.AppVersion:
				str = Localization.Get( "error_new_version_exist" );
				break;
				
			case MFRequestErrorType.ResourceVersion:
				str = Localization.Get( "error_new_data_exist" );
				break;
				
			case MFRequestErrorType.Abort:
				str = Localization.Get( "error_now_maintenance" );
				break;
				
			// The timeout text variant depends only on whether the loaded scene is named
			// "Shanghai".
			case MFRequestErrorType.TimeOut:
				if(Application.loadedLevelName == "Shanghai")
					str = Localization.Get( "indicator_time_outed_1" );
				else{
					str = Localization.Get( "indicator_time_outed_0" );
				}
				break;
				
			default:break;
			}
			
			return str;
		}
		
		/// <summary>
		/// A null input returns an empty string. For {"a":1,"b":{"c":2}} the result is "[\n\ta :
		/// 1\n\tb : [\n\t\tc : 2\n\t]\n]": "a" prints at depth 1, and "b" recurses at depth 2 and
		/// closes at depth 1.
		/// </summary>
		public static string DumpJsonData( Dictionary<string, object> json )
		{
			if( null == json )
			{
				return string.Empty;
			}
			
			string json_str = "[\n";
			json_str += GetJsonDictionaryString( json, 1 );
			json_str += "]";
			
			return json_str;
		}
		
		static string GetJsonDictionaryString( Dictionary<string,object> json, int depth )
		{
			string str = string.Empty;
			string indent = new string( '\t', depth );
			
			// One line a key; a nested dictionary or list is bracketed, its entries one depth deeper.
			foreach( KeyValuePair<string, object> pair in json )
			{
				// Any IList is rebuilt as a dictionary keyed "0", "1", … so it prints like a
				// nested object. Other values are concatenated with their ToString text, and a
				// null value prints as nothing after the colon.
				Dictionary<string, object> child = pair.Value as Dictionary<string, object>;
				IList list = pair.Value as IList;
				if( list != null )
				{
					child = new Dictionary<string, object>();
					for( int i = 0; i < list.Count; i++ ) child.Add( i.ToString(), list[i] );
				}
				if( child != null )
				{
					str += indent + pair.Key + " : [\n" + GetJsonDictionaryString( child, depth + 1 ) + indent + "]\n";
				}
				else
				{
					str += indent + pair.Key + " : " + pair.Value + "\n";
				}
			}
			
			return str;
		}
		
		/// <summary>
		/// Fetches main status and stores it through
		/// UserDataUtil.GetShanghaiStatus().SetMainStatus. The callback runs only on success.
		/// </summary>
		public static void CallGetMainStatus( Action callback )
		{
			// A second call while one is in flight returns at once, and its callback is never
			// invoked.
			if( !isFinishedCommunication ) return;
			isFinishedCommunication = false;
			
			// Only in the Shanghai scene is the indicator given an action, and that action calls
			// this method again with the same callback.
			if(Application.loadedLevelName == "Shanghai"){
				Indicator.Show(()=>{
					CallGetMainStatus(callback);	
				});
			}else{
				Indicator.Show(null);
			}
			
			// No param is passed, so the request carries no "&set=" part. It runs with
			// MFRequestErrorType.All as its ignore type.
			MainStatus( ( result ) =>
			           {
							try
							{
								// An ArgumentException from building MainStatus, storing it or
								// running the callback takes the catch branch. No other exception
								// is caught.
								var mainStatus = new MainStatus(result);
								var shanghaiStatus = UserDataUtil.GetShanghaiStatus();
								shanghaiStatus.SetMainStatus(mainStatus);
								
								if( null != callback )
								{
									// The callback runs before the busy flag is reset, so a
									// CallGetMainStatus made from inside it returns immediately.
									callback();
								}
							}
							catch( ArgumentException )
							{
								// The popup's retry action calls CallGetMainStatus again. That
								// action runs after the flag has been reset below, so the guard
								// lets it through.
								var popup = PopupUtil.CommunicationError(result, true, () =>
					            {
										CallGetMainStatus( callback );
								 });
								 popup.OnCloseFinish = null;
								 popup.OnRestart = delegate() { popup.OnClose(); };
							}
				
							// This runs after both the success path and a caught
							// ArgumentException, and it reopens the guard and stops the indicator.
							isFinishedCommunication = true;
							Indicator.Stop();
						}, null );
		}
		
		/// <summary>
		/// The endpoint methods below share one pattern: a per-request object, a request code, an
		/// optional "&amp;key=value" fragment, Normal mode, and an ignore type of Non or All that
		/// is passed to MFRequest.ignoreAutoReactionErrorType.
		/// </summary>
		public static void MainLoginbonus( Action<MFRequestData> callback )
		{
			var instance = CreateInstanceObject( "_MainLoginbonus" );
			instance.StartCoroutine( instance.Communication( instance, callback,
			                                             "main_loginbonus", string.Empty,
			                                             MFRequest.ConnectionMode.Normal, MFRequestErrorType.Non ) );
		}
		
		/// <summary>
		/// If param is given, it is JSON-serialized after "&amp;set=". For example,
		/// CreateParam({"a":1}) yields "&amp;set=[{\"type\":\"a\",\"value\":1}]". A null param
		/// sends no parameter.
		/// </summary>
		public static void MainStatus( Action<MFRequestData> callback, List<Dictionary<string,object>> param = null )
		{
			var instance = CreateInstanceObject( "_MainStatus" );
			string str = string.Empty;
			if( null != param )
			{
				str = "&set=" + Json.Serialize(param);
			}
			instance.StartCoroutine( instance.Communication( instance, callback,
			                                             "main_status", str,
			                                             MFRequest.ConnectionMode.Normal, MFRequestErrorType.All ) );
		}
		
		/// <summary>
		/// The invite code is inserted into the query text as given.
		/// </summary>
		public static void MainInvite( string invite_code, Action<MFRequestData> callback )
		{
			var instance = CreateInstanceObject( "_MainInvite" );
			instance.StartCoroutine( instance.Communication( instance, callback,
			                                             "main_invite", string.Format("&invite_code={0}",invite_code),
			                                             MFRequest.ConnectionMode.Normal, MFRequestErrorType.Non ) );
		}
		
		/// <summary>
		/// Like MainStatus, this endpoint runs with MFRequestErrorType.All as its ignore type.
		/// </summary>
		public static void MainNews( Action<MFRequestData> callback )
		{
			var instance = CreateInstanceObject( "_MainNews" );
			instance.StartCoroutine( instance.Communication( instance, callback,
			                                             "main_news", string.Empty,
			                                             MFRequest.ConnectionMode.Normal, MFRequestErrorType.All ) );
		}
		
		public static void HandoverCode( Action<MFRequestData> callback )
		{
			var instance = CreateInstanceObject( "_HandoverCode" );
			instance.StartCoroutine( instance.Communication( instance, callback,
			                                             "handover_code", string.Empty,
			                                             MFRequest.ConnectionMode.Normal, MFRequestErrorType.Non ) );
		}
		
		public static void HandoverRegist( string handOverCode, Action<MFRequestData> callback )
		{
			var instance = CreateInstanceObject( "_HandoverRegist" );
			instance.StartCoroutine( instance.Communication( instance, callback,
			                                             "handover_regist", string.Format( "&handover_code={0}", handOverCode ),
			                                             MFRequest.ConnectionMode.Normal, MFRequestErrorType.Non ) );
		}
		
		public static void UserInquirycode( Action<MFRequestData> callback )
		{
			var instance = CreateInstanceObject( "_UserInquirycode" );
			instance.StartCoroutine( instance.Communication( instance, callback,
			                                             "user_inquirycode", string.Empty,
			                                             MFRequest.ConnectionMode.Normal, MFRequestErrorType.Non ) );
		}
		
		public static void PresentList( Action<MFRequestData> callback )
		{
			var instance = CreateInstanceObject( "_PresentList" );
			instance.StartCoroutine( instance.Communication( instance, callback,
			                                             "present_list", string.Empty,
			                                             MFRequest.ConnectionMode.Normal, MFRequestErrorType.Non ) );
		}
		
		public static void PresentReceive( Action<MFRequestData> callback )
		{
			var instance = CreateInstanceObject( "_PresentReceive" );
			instance.StartCoroutine( instance.Communication( instance, callback,
			                                             "present_receive", string.Empty,
			                                             MFRequest.ConnectionMode.Normal, MFRequestErrorType.Non ) );
		}
		
		/// <summary>
		/// The whole param dictionary is JSON-serialized as the presentid value.
		/// </summary>
		public static void PresentSinglereceive( Action<MFRequestData> callback, Dictionary<string,object> param )
		{
			var instance = CreateInstanceObject( "_PresentSinglereceive" );
			instance.StartCoroutine( instance.Communication( instance, callback,
			                                             "present_singlereceive", string.Format("&presentid={0}",Json.Serialize(param)),
			                                             MFRequest.ConnectionMode.Normal, MFRequestErrorType.Non ) );
		}
		
		public static void PresentAllreceive( Action<MFRequestData> callback )
		{
			var instance = CreateInstanceObject( "_PresentAllreceive" );
			instance.StartCoroutine( instance.Communication( instance, callback,
			                                             "present_allreceive", string.Empty,
			                                             MFRequest.ConnectionMode.Normal, MFRequestErrorType.Non ) );
		}
		
		public static void PresentHistory( Action<MFRequestData> callback )
		{
			var instance = CreateInstanceObject( "_PresentHistory" );
			instance.StartCoroutine( instance.Communication( instance, callback,
			                                             "present_history", string.Empty,
			                                             MFRequest.ConnectionMode.Normal, MFRequestErrorType.Non ) );
		}
		
		/// <summary>
		/// Both codes are packed into one JSON object. Given campaign "c" and code "s", the
		/// fragment is &amp;presentcode={"campaign":"c","code":"s"}.
		/// </summary>
		public static void PresentRegistcode( string campaignCode, string serialCode, Action<MFRequestData> callback )
		{
			var instance = CreateInstanceObject( "_PresentRegistcode" );
			var param = new Dictionary<string,object>();
			param.Add( "campaign", campaignCode );
			param.Add( "code", serialCode );
			var presentCode = string.Format("&presentcode={0}", Json.Serialize(param));
			
			instance.StartCoroutine( instance.Communication( instance, callback,
			                                             "present_registcode", presentCode,
			                                             MFRequest.ConnectionMode.Normal, MFRequestErrorType.Non ) );
		}
		
		public static void PresentCampaignlist( Action<MFRequestData> callback )
		{
			var instance = CreateInstanceObject( "_PresentCampaignlist" );
			instance.StartCoroutine( instance.Communication( instance, callback,
			                                             "present_campaignlist", string.Empty,
			                                             MFRequest.ConnectionMode.Normal, MFRequestErrorType.Non ) );
		}
		
		public static void ResourceList( Action<MFRequestData> callback )
		{
			var instance = CreateInstanceObject( "_ResourceList" );
			instance.StartCoroutine( instance.Communication( instance, callback,
			                                             "resource_list", string.Empty,
			                                             MFRequest.ConnectionMode.Normal, MFRequestErrorType.Non ) );
		}
		
		public static void ShopList(Action<MFRequestData> callback)
		{
			var instance = CreateInstanceObject( "_ShopList" );
			instance.StartCoroutine( instance.Communication( instance, callback,
			                                             "shop_list", string.Empty,
			                                             MFRequest.ConnectionMode.Normal, MFRequestErrorType.Non ) );
		}
		
		public static void ShopIspurchase( string itemType, string itemId, Action<MFRequestData> callback)
		{
			var instance = CreateInstanceObject( "_ShopIspurchase" );
			instance.StartCoroutine( instance.Communication( instance, callback,
			                                             "shop_ispurchase", string.Empty,
			                                             MFRequest.ConnectionMode.Normal, MFRequestErrorType.Non ) );
		}
		public static void ShopIspurchase(Action<MFRequestData> callback)
		{
			var instance = CreateInstanceObject( "_ShopIspurchase" );
			instance.StartCoroutine( instance.Communication( instance, callback,
			                                             "shop_ispurchase", string.Empty,
			                                             MFRequest.ConnectionMode.Normal, MFRequestErrorType.Non ) );
		}
		
		/// <summary>
		/// method names the query key. With method "x" and a param list, the fragment is
		/// "&amp;x=[...]". When param is null, nothing is sent and method is ignored.
		/// </summary>
		public static void StageInfo( Action<MFRequestData> callback, string method, List<Dictionary<string,object>> param = null )
		{
			var instance = CreateInstanceObject( "_StageInfo" );
			string req = string.Empty;
			if( null != param )
			{
				req = string.Format("&{0}={1}",method,Json.Serialize(param));
			}
			instance.StartCoroutine( instance.Communication( instance, callback,
			                                             "stage_info", req,
			                                             MFRequest.ConnectionMode.Normal, MFRequestErrorType.Non ) );
		}
		
		/// <summary>
		/// Builds the fragment the same way as StageInfo, but sends it with the stage_restore
		/// request code.
		/// </summary>
		public static void StageRestore( Action<MFRequestData> callback, string method, List<Dictionary<string,object>> param = null )
		{
			var instance = CreateInstanceObject( "_StageRestore" );
			string req = string.Empty;
			if( null != param )
			{
				req = string.Format("&{0}={1}",method, Json.Serialize(param));
			}
			instance.StartCoroutine( instance.Communication( instance, callback,
			                                             "stage_restore", req,
			                                             MFRequest.ConnectionMode.Normal, MFRequestErrorType.Non ) );
		}
		
		
		// ----------------- private ------------------------

		static CommunicationUtil CreateInstanceObject( string objectName )
		{
			// The GameObject constructor attaches the component, and GetComponent returns it.
			// Giving each request its own object keeps concurrent requests from sharing state.
			GameObject obj = new GameObject( objectName, typeof( CommunicationUtil ) );
			return obj.GetComponent<CommunicationUtil>();
		}
		
		/// <summary>
		/// Callers pass the same component the coroutine runs on, so instance and this refer to the
		/// same object.
		/// </summary>
		IEnumerator Communication( CommunicationUtil instance, Action<MFRequestData> callback,
			              string request_code, string request_parm,
		                  MFRequest.ConnectionMode mode, MFRequestErrorType ignoreErrorType = MFRequestErrorType.Non )
		{
			MFRequest req = MFRequest.AttachRequest( gameObject );
			// This is set before StartRequest so that it applies to this request.
			req.ignoreAutoReactionErrorType = ignoreErrorType;
			// The coroutine suspends until the request coroutine finishes, so the callback sees
			// the completed requestData.
			yield return instance.StartCoroutine( req.StartRequest( request_code, request_parm, mode ) );

			if( null != callback )
			{
				callback( req.requestData );
			}
			// The object is destroyed after the callback, so each helper object lives for exactly
			// one request.
			Destroy ( instance.gameObject );
		}
	}
}
