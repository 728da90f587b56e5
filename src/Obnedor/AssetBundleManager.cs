/*
 * Loads asset bundles through Unity's download cache, keeps them by bundle name in one shared,
 * lazily created instance, and hands out assets from them. Load is a coroutine that waits for the
 * cache, then downloads or reads the bundle for a URL and version. While it waits it publishes
 * Progress, then stores the bundle and calls one of two callbacks. GetAsset works only after Load
 * has stored the named bundle. Clean unloads everything, empties the cache and resets the recorded
 * version. IsNeedLoad combines a user-progress rule with IsExist.
 */
using System.Collections.Generic;
using UnityEngine;
using Obnedor.ErrorController;


namespace Obnedor
{
	/// <summary>
	/// AssetBundleを用いて、Assetのロードなどを行うマネージャー
	/// </summary>
	public sealed class AssetBundleManager
	{
		/// <summary>
		/// シングルトンインスタンス
		/// </summary>
		private static AssetBundleManager instance;
		
		/// <summary>
		/// AssetBundleオブジェクト
		/// </summary>
		private Dictionary<string, AssetBundle> bundle = new Dictionary<string, AssetBundle>();
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
        public AssetBundleManager()
        {
        }
		
		/// <summary>
		/// シングルトンインスタンスを取得する
		/// </summary>
		public static AssetBundleManager Instance
		{
			get
			{
				// Created on first access; every later call returns the same object.
				if (instance == null){
					instance = new AssetBundleManager();
				}
				return instance;
			}
		}
		
		/// <summary>
		/// 進捗状況
		/// </summary>
		public float Progress
		{
			get;
			private set;
		}
		
        /// <summary>
        /// AssetBundleをロードして、キャッシュに保存する
        /// </summary>
        /// <param name="root">ルートURL</param>
        /// <param name="bundleName">バンドル名</param>
        /// <param name="version">バージョン</param>
        /// <param name="successCallback">成功時のコールバック</param>
        /// <param name="errorCallback">エラー時のコールバック</param>
        public System.Collections.IEnumerator Load(string root, string bundleName, int version, System.Action successCallback, System.Action errorCallback)
        {
			DeviceConsole.Log("-SH-:AssetBundleManager::Load Start");
			
			// For root "R" and bundleName "chars" the URL becomes "R/chars.unity3d".
			string url = string.Format("{0}/{1}.unity3d", root, bundleName);
			DeviceConsole.Log("-SH-:AssetBundleManager::Load Url : " + url);
			DeviceConsole.Log("-SH-:AssetBundleManager::Load version : " + version);
			DeviceConsole.Log("-SH-:AssetBundleManager::Load Is version cached : " + Caching.IsVersionCached(url, version));
			
			// The cache must be ready before LoadFromCacheOrDownload is used, so the coroutine
			// yields one frame at a time until it is.
			while(!Caching.ready){
				yield return null;
			}
		      
			using (var www = WWW.LoadFromCacheOrDownload(url, version))
			{
				// Progress is refreshed each frame and set once more after completion, so callers
				// see the final value.
				while(!www.isDone){
					Progress = www.progress;
					yield return null;
				}
				Progress = www.progress;

				// On error nothing is stored and only errorCallback runs.
				if(www.error != null){
					DeviceConsole.Log("-SH-:AssetBundleManager::Load www.error : " + www.error);
					if(errorCallback != null) errorCallback();
					yield break;
				}
				
				// A name already held keeps its earlier bundle, and a null assetBundle is not
				// stored.
				if (!bundle.ContainsKey(bundleName)){
					DeviceConsole.Log("-SH-:AssetBundleManager::Load www.assetBundle : " + www.assetBundle);
				    if (www.assetBundle != null) {
						bundle.Add(bundleName, www.assetBundle);
			        }
				}
			}
			
			// Also runs when the name was already held or nothing was stored, so success does not
			// guarantee GetAsset will find the bundle.
			if(successCallback != null) successCallback();
			
			DeviceConsole.Log("-SH-:AssetBundleManager::Load End");
        }

        /// <summary>
        /// Assetを取得する
        /// </summary>
        /// <param name="bundleName">バンドル名</param>
        /// <param name="assetName">Asset名</param>
        public object GetAsset(string bundleName, string assetName)
        {
			DeviceConsole.Log("-SH-:AssetBundleManager::GetAsset bundleName : " + bundleName + ", assetName : " + assetName);
			object result = null;
			
			if (string.IsNullOrEmpty(bundleName))
				throw new System.ArgumentException("-SH-:AssetBundleManager::GetAsset Null or empty bundleName.");
			
			// A name that was never loaded, or was cleared by Clean, throws here.
			if (!bundle.ContainsKey(bundleName) || bundle[bundleName] == null )
				throw new System.ArgumentException("-SH-:AssetBundleManager::GetAsset Bundle not found.");
			
			// An empty name selects the bundle's main asset instead of a named one.
			if (assetName == string.Empty ){
				result = bundle[bundleName].mainAsset;
			}else if (bundle[bundleName].Contains(assetName)){
				result = bundle[bundleName].Load(assetName);
			}else{
				throw new System.ArgumentException("-SH-:AssetBundleManager::GetAsset Not exist asset.");
			}

			DeviceConsole.Log("-SH-:AssetBundleManager::GetAsset result : " + result);
			return result;
        }

        
        /// <summary>
        /// すべてのAssetをアンロードする
        /// </summary>
        public void Clean()
        {
            if(IsExist()){
				foreach(var tempBundle in bundle.Values){
					// Unload(true) also unloads objects already loaded from each bundle.
					tempBundle.Unload(true);
				}
				bundle.Clear();
			}
			// The cache is cleaned even when no bundle is held.
			Caching.CleanCache();
			ApplicationInfo.LoadingResourceVersion = string.Empty;
			PlayerPrefsManager.SetCurrentBundleVersion(-1);		// 端末に記録されている最新バージョンをリセット
        }

        /// <summary>
		/// アセットバンドルのロードが必要かを調べる
		/// </summary>
		/// <returns>必要であれば <c>true</c>, otherwise <c>false</c>.</returns>
		public bool IsNeedLoad()
		{
			ShanghaiStatus shanghaiStatus = UserDataUtil.GetShanghaiStatus();
			// With MaxArea 1 and MaxStage 25 this is true; with MaxArea 1 and MaxStage 24 it is
			// false.
			bool isNeedLoadBundleWorkCondition = (shanghaiStatus.MaxArea > 1) || (shanghaiStatus.MaxStage >= 25);	// 上海が解禁される条件
			
			// Checks the shared Instance, not this object.
			return isNeedLoadBundleWorkCondition && !Instance.IsExist();
		}
		
		/// <summary>
		/// AssetBundleObjectの存在チェック
		/// </summary>
		public bool IsExist()
		{
			// Any stored bundle counts, whatever its name.
			return bundle.Count > 0;
		}
    }
}
