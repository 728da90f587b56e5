/*
 * Abstract base for API-call components. Subclasses implement Call as a coroutine. They share two
 * error masks, one for network failures and one for failures that need a restart, and a
 * DataManager that is fetched lazily.
 */
using UnityEngine;
using System.Collections;

/*
 *  API呼び出しの基本メソッドをクラス化
 */
public abstract class APICall : MonoBehaviour {
	// ネットワークエラー
	protected const Obnedor.MFRequestErrorType NetworkError=
		Obnedor.MFRequestErrorType.Http|
		Obnedor.MFRequestErrorType.SunServer|
		Obnedor.MFRequestErrorType.InvalidJSON|
		Obnedor.MFRequestErrorType.NotConnect;
	// システムエラー （再度起動が必要なエラー）
	protected const Obnedor.MFRequestErrorType SystemError=
		Obnedor.MFRequestErrorType.AppVersion|
		Obnedor.MFRequestErrorType.ResourceVersion|
		Obnedor.MFRequestErrorType.Maintenance;
	
	//	かならずEnumratorで実装すること。
	public abstract IEnumerator Call();
	
	//	DataManager管理
	private Obnedor.DataManager _dataManager;
	protected Obnedor.DataManager dataManager{
		get{
			// The manager is fetched on first access and cached, so later reads reuse the same
			// instance.
			if(_dataManager == null){
				_dataManager = Obnedor.UserDataUtil.GetDataManager();
			}
			return _dataManager;
		}
	}
}
