/*
 * Loads the sakura background: nine textures come from the ns_bg_sakura bundle by name and become
 * main textures of inspector-assigned materials. The callback then runs synchronously.
 */
using UnityEngine;
using System;

namespace Obnedor {
public class ModelBgSakuraScene : ModelBgSceneBase {

	const string BUNDLE_NAME = "ns_bg_sakura";
	[SerializeField]
	MaterialDatas materialDatas;

	public override void Load(Action callback)
	{
		AssetBundleManager assetManager = AssetBundleManager.Instance;
		// An asset that is not a Texture2D becomes null through the as cast and clears that
		// material's main texture; every renderer sharing the material sees the change.
		materialDatas._Bridge.mainTexture = (UnityEngine.Texture)( assetManager.GetAsset(BUNDLE_NAME,"Bridge") as Texture2D);
		materialDatas._Env.mainTexture = (UnityEngine.Texture)( assetManager.GetAsset(BUNDLE_NAME,"Env") as Texture2D);
		materialDatas._grass.mainTexture = (UnityEngine.Texture)( assetManager.GetAsset(BUNDLE_NAME,"mountain") as Texture2D);
		materialDatas._mountain.mainTexture = (UnityEngine.Texture)( assetManager.GetAsset(BUNDLE_NAME,"mountain") as Texture2D);
		materialDatas._River.mainTexture = (UnityEngine.Texture)( assetManager.GetAsset(BUNDLE_NAME,"River") as Texture2D);
		materialDatas._round_water.mainTexture = (UnityEngine.Texture)( assetManager.GetAsset(BUNDLE_NAME,"round_water") as Texture2D);
		materialDatas._sakuraBranch.mainTexture = (UnityEngine.Texture)( assetManager.GetAsset(BUNDLE_NAME,"sakuraBranch") as Texture2D);
		materialDatas._Sky.mainTexture = (UnityEngine.Texture)( assetManager.GetAsset(BUNDLE_NAME,"Sky") as Texture2D);
		materialDatas._Tree.mainTexture = (UnityEngine.Texture)( assetManager.GetAsset(BUNDLE_NAME,"Tree") as Texture2D);
		if (callback != null) {
			callback();
		}
	}

	/// <summary>
	/// Fields are serialized by name, so renaming one loses its inspector assignment; each needs
	/// its own line in Load.
	/// </summary>
	[Serializable]
	struct MaterialDatas {
		public Material _Bridge;
		public Material _Env;
		public Material _grass;
		public Material _mountain;
		public Material _River;
		public Material _round_water;
		public Material _sakuraBranch;
		public Material _Sky;
		public Material _Tree;
	}
	
}
}
