/*
 * Loads background D by fetching four textures from the ns_bg_d bundle and assigning each to its
 * inspector-set material. It then calls the callback synchronously.
 */
using UnityEngine;
using System;

namespace Obnedor {
public class ModelBgDScene : ModelBgSceneBase {

	const string BUNDLE_NAME = "ns_bg_d";
	[SerializeField]
	MaterialDatas materialDatas;

	public override void Load(Action callback)
	{
		AssetBundleManager assetManager = AssetBundleManager.Instance;

		materialDatas._NS_BGD_ot001.mainTexture = (UnityEngine.Texture)( assetManager.GetAsset(BUNDLE_NAME,"NS_BGD_ot001") as Texture2D);
		materialDatas._NS_BGD_ot002.mainTexture = (UnityEngine.Texture)( assetManager.GetAsset(BUNDLE_NAME,"NS_BGD_ot002") as Texture2D);
		materialDatas._NS_BGD_ot003.mainTexture = (UnityEngine.Texture)( assetManager.GetAsset(BUNDLE_NAME,"NS_BGD_ot003") as Texture2D);
		materialDatas._NS_BGD_ot005.mainTexture = (UnityEngine.Texture)( assetManager.GetAsset(BUNDLE_NAME,"NS_BGD_ot005") as Texture2D);
		// Runs only after every assignment, so the callback sees the materials ready.
		if (callback != null) {
			callback();
		}
	}

	/// <summary>
	/// Each field needs a matching line in Load; renaming a field drops its serialized inspector
	/// assignment.
	/// </summary>
	[Serializable]
	struct MaterialDatas {
		public Material _NS_BGD_ot001;
		public Material _NS_BGD_ot002;
		public Material _NS_BGD_ot003;
		public Material _NS_BGD_ot005;
	}
	
}
}
