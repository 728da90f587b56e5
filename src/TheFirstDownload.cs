/*
 * Waits one frame, then Update sets the OBB load flag and loads Logo once. isExistsEXpack returns
 * 0 and Start sets state 1, so state 0 never waits.
 */
using System.Collections;
using UnityEngine;
using Obnedor;

public class TheFirstDownload : MonoBehaviour 
{
	[SerializeField]private Camera maincam;
	private int iChangeScene; // 0:拡張パック待ち,1:シーン切り替え前,2:シーン切り替え後

	string appVersion;
		 		
	IEnumerator Start() {
		// 1フレGUIの初期化を待つため
		yield return null;

		// STDAlone環境なら拡張パックも無視
		iChangeScene = 1;
	}
	
	void Update() {
		// OBBのダウンロードを検知するまで待つ処理
		if(iChangeScene==0){
			if(isExistsEXpack()==0){
				iChangeScene=1;
			}
		}
		if(iChangeScene==1){
			DeviceConsole.Log("scene change to splash");
			PlayerPrefsManager.SetFinishOBBLoad(true);
			Application.LoadLevel("Logo");
			iChangeScene = 2;
		}
	}


	#region 拡張パック
	int isExistsEXpack(){
		return 0;
	}
	#endregion
}
