/*
 * Loads the Machupichu background: Load takes fourteen textures from the ns_bg_machupichu bundle,
 * each looked up by the name string in its own call. It sets them as main textures of materials
 * assigned in the inspector, then invokes the callback on the same call stack.
 */
using UnityEngine;
using System;

namespace Obnedor {
public class ModelBgMachupichuScene : ModelBgSceneBase {

	const string BUNDLE_NAME = "ns_bg_machupichu";
	[SerializeField]
	MaterialDatas materialDatas;

	public override void Load(Action callback)
	{
		AssetBundleManager assetManager = AssetBundleManager.Instance;

		// Lookup names are the bundle's asset names, not the field names, so a renamed asset must
		// be changed here rather than in the struct.
		materialDatas._bird_mat.mainTexture = (UnityEngine.Texture)( assetManager.GetAsset(BUNDLE_NAME,"Fog") as Texture2D);
		materialDatas._Brick_01.mainTexture = (UnityEngine.Texture)( assetManager.GetAsset(BUNDLE_NAME,"Brick_01") as Texture2D);
		materialDatas._Brick_02.mainTexture = (UnityEngine.Texture)( assetManager.GetAsset(BUNDLE_NAME,"Brick_02") as Texture2D);
		materialDatas._Brick_03.mainTexture = (UnityEngine.Texture)( assetManager.GetAsset(BUNDLE_NAME,"Brick_03") as Texture2D);
		materialDatas._Brick_04.mainTexture = (UnityEngine.Texture)( assetManager.GetAsset(BUNDLE_NAME,"Brick_04") as Texture2D);
		materialDatas._Fog.mainTexture = (UnityEngine.Texture)( assetManager.GetAsset(BUNDLE_NAME,"Fog") as Texture2D);
		materialDatas._Grass.mainTexture = (UnityEngine.Texture)( assetManager.GetAsset(BUNDLE_NAME,"Grass") as Texture2D);
		materialDatas._Mountain_01.mainTexture = (UnityEngine.Texture)( assetManager.GetAsset(BUNDLE_NAME,"Mountain_01") as Texture2D);
		materialDatas._Mountain_02.mainTexture = (UnityEngine.Texture)( assetManager.GetAsset(BUNDLE_NAME,"Mountain_02") as Texture2D);
		materialDatas._Mountain_Fog.mainTexture = (UnityEngine.Texture)( assetManager.GetAsset(BUNDLE_NAME,"Moutain_Fog") as Texture2D);
		materialDatas._Rock.mainTexture = (UnityEngine.Texture)( assetManager.GetAsset(BUNDLE_NAME,"Rock") as Texture2D);
		materialDatas._Sky.mainTexture = (UnityEngine.Texture)( assetManager.GetAsset(BUNDLE_NAME,"Sky") as Texture2D);
		materialDatas._Step.mainTexture = (UnityEngine.Texture)( assetManager.GetAsset(BUNDLE_NAME,"Step") as Texture2D);
		materialDatas._Tree.mainTexture = (UnityEngine.Texture)( assetManager.GetAsset(BUNDLE_NAME,"Tree") as Texture2D);
		// The callback is optional; passing null just ends the load without notice.
		if (callback != null) {
			callback();
		}
	}

	/// <summary>
	/// Material fields are serialized by name: adding one needs a line in Load, and renaming one
	/// loses the material assigned in the inspector.
	/// </summary>
	[Serializable]
	struct MaterialDatas {
		public Material _bird_mat;
		public Material _Brick_01;
		public Material _Brick_02;
		public Material _Brick_03;
		public Material _Brick_04;
		public Material _Fog;
		public Material _Grass;
		public Material _Mountain_01;
		public Material _Mountain_02;
		public Material _Mountain_Fog;
		public Material _Rock;
		public Material _Sky;
		public Material _Step;
		public Material _Tree;
	}
	
}
}
