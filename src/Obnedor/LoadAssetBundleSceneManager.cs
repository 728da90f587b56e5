/*
 * Fades in, asks ResourceManager to bring prefabs and bundles up to date, then loads each
 * configured AssetBundle one after another. It then changes to the scene stored in the shared
 * next-scene parameters. The ResourceManager callback starts the bundle loop. When that callback
 * reports loading, a saved flag is set so the next launch repeats the check, and the flag is
 * cleared only after every bundle has finished.
 */
using UnityEngine;
using System;
using System.Collections;

namespace Obnedor {
    /// <summary>
    /// AssetBundle取得シーンマネージャ
    /// </summary>
    public class LoadAssetBundleSceneManager : SceneBase {
        /// <summary> ビュー </summary>
        [SerializeField] private LoadAssetBundleView loadAssetBundleView;

        /// <summary> 読み込むAssetBundle名 </summary>
        [SerializeField] private String[] loadAssetBundleNames;

        private IEnumerator Start() {
            yield return StartCoroutine(this.FadeIn());
            this.LoadResources();
        }

        /// <summary>
        /// PrefabとAssetBundleを最新のバージョンに更新
        /// </summary>
        private void LoadResources() {
            ResourceManager resourceManager = ResourceManager.Instance;
            resourceManager.Callback = (isLoading) => {
                // 次回起動時もローディング同様のチェック
                if (isLoading) { PlayerPrefsManager.SetLoadingAssetBundle(true); }

                // 次のシーンへ 
                this.StartCoroutine(LoadAssetBundle());
            };
            resourceManager.Load();
        }
        
        /// <summary>
        /// アセットバンドルを読み込む
        /// </summary>
        private IEnumerator LoadAssetBundle() {
            int bundleVersion = PlayerPrefsManager.GetCurrentBundleVersion();
            ResourceManager resourceMng = ResourceManager.Instance;

            this.loadAssetBundleView.AllFileCount = this.loadAssetBundleNames.Length;
            this.loadAssetBundleView.IsUpdated = true;
            for (int i = 0; i < this.loadAssetBundleNames.Length; i++) {
                bool isFinish = false;
                
                // The completion callback sets isFinish and bumps the view's FinishCount, and the
                // loop below polls about once a frame, so bundles load strictly in order; with
                // three names the count goes 1, 2, 3 against AllFileCount 3.
                resourceMng.LoadAssetBundle(resourceMng.ResourceList.LatestResourceRoot,
                                            this.loadAssetBundleNames[i],
                                            bundleVersion, () => {
                                                isFinish = true;
                                                this.loadAssetBundleView.FinishCount++;
                                            });
                
                while (!isFinish) {
                    yield return new WaitForSeconds(0f);
                }
            }
            
            PlayerPrefsManager.SetLoadingAssetBundle(false);
            CommonManager commonMng = CommonManager.GetInstance();
            // NextScene is expected in nextSceneParm; the entry is removed once read.
            String nextScene = (String)commonManager.nextSceneParm[NextSceneParamKey.NextScene];
            commonMng.nextSceneParm.Remove(NextSceneParamKey.NextScene);
            this.SceneChange(nextScene, true, null);
        }
    }
}
