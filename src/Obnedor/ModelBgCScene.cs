/*
 * Loads background C: Load fetches seven textures from the ns_bg_c asset bundle by name and
 * assigns each to a material set in the inspector. It then calls the callback synchronously.
 */
using UnityEngine;
using System;

namespace Obnedor {
public class ModelBgCScene : ModelBgSceneBase {

	const string BUNDLE_NAME = "ns_bg_c";
	[SerializeField]
	MaterialDatas materialDatas;

	public override void Load(Action callback)
	{
		AssetBundleManager assetManager = AssetBundleManager.Instance;
		// The as cast yields null for an asset that is not a Texture2D, leaving that material
		// without a main texture; the change applies to every renderer sharing the material.
		materialDatas._NS_BGC_ot001.mainTexture = (UnityEngine.Texture)( assetManager.GetAsset(BUNDLE_NAME,"NS_BGC_ot001") as Texture2D);
		materialDatas._NS_BGC_ot002.mainTexture = (UnityEngine.Texture)( assetManager.GetAsset(BUNDLE_NAME,"NS_BGC_ot002") as Texture2D);
		materialDatas._NS_BGC_ot003.mainTexture = (UnityEngine.Texture)( assetManager.GetAsset(BUNDLE_NAME,"NS_BGC_ot003") as Texture2D);
		materialDatas._NS_BGC_ot004.mainTexture = (UnityEngine.Texture)( assetManager.GetAsset(BUNDLE_NAME,"NS_BGC_ot004") as Texture2D);
		materialDatas._NS_BGC_ot005.mainTexture = (UnityEngine.Texture)( assetManager.GetAsset(BUNDLE_NAME,"NS_BGC_ot005") as Texture2D);
		materialDatas._NS_BGC_ot006.mainTexture = (UnityEngine.Texture)( assetManager.GetAsset(BUNDLE_NAME,"NS_BGC_ot006") as Texture2D);
		materialDatas._NS_BGC_ot007.mainTexture = (UnityEngine.Texture)( assetManager.GetAsset(BUNDLE_NAME,"NS_BGC_ot007") as Texture2D);
		if (callback != null) {
			callback();
		}
	}

	/// <summary>
	/// Serialized so the inspector fills it; a field keeps its assignment only while its name is
	/// unchanged.
	/// </summary>
	[Serializable]
	struct MaterialDatas {
		public Material _NS_BGC_ot001;
		public Material _NS_BGC_ot002;
		public Material _NS_BGC_ot003;
		public Material _NS_BGC_ot004;
		public Material _NS_BGC_ot005;
		public Material _NS_BGC_ot006;
		public Material _NS_BGC_ot007;
	}
	
}
}
