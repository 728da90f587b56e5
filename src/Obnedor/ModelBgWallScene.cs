/*
 * Loads the textures for the wall background. Load fetches sixteen textures by name from the
 * ns_bg_wall asset bundle and assigns each to the matching material slot filled in the inspector.
 * It then calls the callback in the same call, with no waiting in between. Because the slots hold
 * Material references, every renderer that uses those materials shows the new textures.
 */
namespace Obnedor
{
    using System;
    using UnityEngine;

    public class ModelBgWallScene : ModelBgSceneBase
    {

        private const string BUNDLE_NAME = "ns_bg_wall";

        /// <summary>
        /// Inspector-filled material slots; each one must be assigned, or setting its mainTexture
        /// fails.
        /// </summary>
        [SerializeField]
        private MaterialDatas materialDatas;

        /*----------------------------------------
          public : methods
          ----------------------------------------*/

        public override void Load(Action callback)
        {
            AssetBundleManager abMgr = AssetBundleManager.Instance;

            // Each asset name matches its field name without the leading underscore, and a result
            // that is not a Texture2D becomes null through the as cast.
            materialDatas._bird.mainTexture = abMgr.GetAsset(BUNDLE_NAME, "bird") as Texture2D;
            materialDatas._Brick01.mainTexture = abMgr.GetAsset(BUNDLE_NAME, "Brick01") as Texture2D;
            materialDatas._Brick02.mainTexture = abMgr.GetAsset(BUNDLE_NAME, "Brick02") as Texture2D;
            materialDatas._Brick03.mainTexture = abMgr.GetAsset(BUNDLE_NAME, "Brick03") as Texture2D;
            materialDatas._cloud.mainTexture = abMgr.GetAsset(BUNDLE_NAME, "cloud") as Texture2D;
            materialDatas._Floor03.mainTexture = abMgr.GetAsset(BUNDLE_NAME, "Floor03") as Texture2D;
            materialDatas._floor128.mainTexture = abMgr.GetAsset(BUNDLE_NAME, "floor128") as Texture2D;
            materialDatas._Fog.mainTexture = abMgr.GetAsset(BUNDLE_NAME, "Fog") as Texture2D;
            materialDatas._Grass02.mainTexture = abMgr.GetAsset(BUNDLE_NAME, "Grass02") as Texture2D;
            materialDatas._Mountain.mainTexture = abMgr.GetAsset(BUNDLE_NAME, "Mountain") as Texture2D;
            materialDatas._Shadow.mainTexture = abMgr.GetAsset(BUNDLE_NAME, "Shadow") as Texture2D;
            materialDatas._Snow2.mainTexture = abMgr.GetAsset(BUNDLE_NAME, "Snow2") as Texture2D;
            materialDatas._Snow3.mainTexture = abMgr.GetAsset(BUNDLE_NAME, "Snow3") as Texture2D;
            materialDatas._Snow4.mainTexture = abMgr.GetAsset(BUNDLE_NAME, "Snow4") as Texture2D;
            materialDatas._Tree.mainTexture = abMgr.GetAsset(BUNDLE_NAME, "Tree") as Texture2D;
            materialDatas._Tree02.mainTexture = abMgr.GetAsset(BUNDLE_NAME, "Tree02") as Texture2D;

            // The callback is optional and runs right after the sixteen assignments.
            if (callback != null) { callback(); }
        }



        /// <summary>
        /// Serializable so that Unity shows and stores the sixteen slots in the inspector; as a
        /// struct it is stored inline in the component.
        /// </summary>
        [Serializable]
        private struct MaterialDatas
        {
            public Material _bird;
            public Material _Brick01;
            public Material _Brick02;
            public Material _Brick03;
            public Material _cloud;
            public Material _Floor03;
            public Material _floor128;
            public Material _Fog;
            public Material _Grass02;
            public Material _Mountain;
            public Material _Shadow;
            public Material _Snow2;
            public Material _Snow3;
            public Material _Snow4;
            public Material _Tree;
            public Material _Tree02;
        }
    }
}
