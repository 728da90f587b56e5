/*
 * Loads the textures for the waterfall background. Load fetches twelve textures named WF_BG_001 to
 * WF_BG_012 from the ns_bg_water_fall asset bundle and assigns each to the material slot of the
 * same name. The callback runs in the same call once all twelve are set. Because the slots
 * reference Material assets, every renderer that uses them picks up the new textures.
 */
namespace Obnedor
{
    using System;
    using UnityEngine;

    public class ModelBgWaterFallScene : ModelBgSceneBase
    {

        private const string BUNDLE_NAME = "ns_bg_water_fall";

        /// <summary>
        /// Inspector-filled material slots; each must be assigned before Load runs.
        /// </summary>
        [SerializeField]
        private MaterialDatas materialDatas;

        /*----------------------------------------
          public : methods
          ----------------------------------------*/

        public override void Load(Action callback)
        {
            AssetBundleManager abMgr = AssetBundleManager.Instance;

            // The numbering maps one-to-one: asset WF_BG_00n goes to field _WF_BG_00n, and a
            // non-Texture2D result becomes null through the as cast.
            materialDatas._WF_BG_001.mainTexture = abMgr.GetAsset(BUNDLE_NAME, "WF_BG_001") as Texture2D;
            materialDatas._WF_BG_002.mainTexture = abMgr.GetAsset(BUNDLE_NAME, "WF_BG_002") as Texture2D;
            materialDatas._WF_BG_003.mainTexture = abMgr.GetAsset(BUNDLE_NAME, "WF_BG_003") as Texture2D;
            materialDatas._WF_BG_004.mainTexture = abMgr.GetAsset(BUNDLE_NAME, "WF_BG_004") as Texture2D;
            materialDatas._WF_BG_005.mainTexture = abMgr.GetAsset(BUNDLE_NAME, "WF_BG_005") as Texture2D;
            materialDatas._WF_BG_006.mainTexture = abMgr.GetAsset(BUNDLE_NAME, "WF_BG_006") as Texture2D;
            materialDatas._WF_BG_007.mainTexture = abMgr.GetAsset(BUNDLE_NAME, "WF_BG_007") as Texture2D;
            materialDatas._WF_BG_008.mainTexture = abMgr.GetAsset(BUNDLE_NAME, "WF_BG_008") as Texture2D;
            materialDatas._WF_BG_009.mainTexture = abMgr.GetAsset(BUNDLE_NAME, "WF_BG_009") as Texture2D;
            materialDatas._WF_BG_010.mainTexture = abMgr.GetAsset(BUNDLE_NAME, "WF_BG_010") as Texture2D;
            materialDatas._WF_BG_011.mainTexture = abMgr.GetAsset(BUNDLE_NAME, "WF_BG_011") as Texture2D;
            materialDatas._WF_BG_012.mainTexture = abMgr.GetAsset(BUNDLE_NAME, "WF_BG_012") as Texture2D;

            // The callback is optional and is called synchronously after the last assignment.
            if (callback != null) { callback(); }
        }

        /*----------------------------------------
          private : variable
          ----------------------------------------*/

        [Serializable]
        private struct MaterialDatas
        {
            /// <summary>
            /// Twelve Serializable slots, stored inline in the component and filled in the
            /// inspector.
            /// </summary>
            public Material _WF_BG_001;
            public Material _WF_BG_002;
            public Material _WF_BG_003;
            public Material _WF_BG_004;
            public Material _WF_BG_005;
            public Material _WF_BG_006;
            public Material _WF_BG_007;
            public Material _WF_BG_008;
            public Material _WF_BG_009;
            public Material _WF_BG_010;
            public Material _WF_BG_011;
            public Material _WF_BG_012;
        }
    }
}
