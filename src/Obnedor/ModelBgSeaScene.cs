/*
 * Loads the sea background: four textures from the ns_bg_sea bundle become main textures of
 * inspector-assigned materials. The callback then runs synchronously.
 */
using UnityEngine;
using System;

namespace Obnedor {
public class ModelBgSeaScene : ModelBgSceneBase {

	const string BUNDLE_NAME = "ns_bg_sea";
	[SerializeField]
	MaterialDatas materialDatas;

	public override void Load(Action callback)
	{
		AssetBundleManager assetManager = AssetBundleManager.Instance;
		materialDatas._bg_sea_01.mainTexture = (UnityEngine.Texture)( assetManager.GetAsset(BUNDLE_NAME,"bg_sea_01") as Texture2D);
		materialDatas._bg_sea_03.mainTexture = (UnityEngine.Texture)( assetManager.GetAsset(BUNDLE_NAME,"bg_sea_03") as Texture2D);
		materialDatas._bg_sea_05.mainTexture = (UnityEngine.Texture)( assetManager.GetAsset(BUNDLE_NAME,"bg_sea_05") as Texture2D);
		materialDatas._bg_sea_11.mainTexture = (UnityEngine.Texture)( assetManager.GetAsset(BUNDLE_NAME,"bg_sea_11") as Texture2D);
		if (callback != null) {
			callback();
		}
	}

	/// <summary>
	/// Serialized by field name: renaming a field loses its inspector material, and a new field
	/// needs its own line in Load.
	/// </summary>
	[Serializable]
	struct MaterialDatas {
		public Material _bg_sea_01;
		public Material _bg_sea_03;
		public Material _bg_sea_05;
		public Material _bg_sea_11;
	}
	
}
}
