/*
 * Controls the constellation textures under one area background. Children named Texture1 to
 * TextureN, where N is Consts.AREA_CONSTELLATION_COUNT, are collected lazily into a list by
 * SetInvisibleBorder or SetTextures. One of those two must run before InitAnimation or
 * PlayAnimation index into the list. The class swaps textures from an asset bundle, dims
 * constellations past a border, and fades one in at a time with its TweenAlpha.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Obnedor
{
	[RequireComponent(typeof(TweenAlpha))]
	[RequireComponent(typeof(UISprite))]
	public class ConstellationBg: MonoBehaviour {

		const float DISABLE_ALPHA = 0.3f;

		//「StageBG」の「Area_bg_xx」直下にあり、星座の一つひとつのUIに該当する
		private List<GameObject> constellations = new List<GameObject>();

		public void SetInvisibleBorder(int start){
			if(constellations.Count == 0){
				PushObjects();
			}
			for(int i=0; i<constellations.Count; i++){
				// Indices up to start stay untouched; with start 2, index 3 onward loses its tween
				// and is dimmed to 0.3.
				if(start >= i) continue;

				UITweener tweener = constellations[i].GetComponent<UITweener>();
				Destroy(tweener);

				UITexture texture = constellations[i].GetComponent<UITexture>();
				texture.alpha = DISABLE_ALPHA;
			}
		}

		// バックグラウンドの各Areaのテクスチャを指定の物に変える
		public void SetTextures(int area){
			if(constellations.Count == 0){
				PushObjects();
			}
			for(int i=0; i<constellations.Count; i++){
				UITexture texture = constellations[i].GetComponent<UITexture>();
				//Managerインスタンスの取得
				AssetBundleManager manager = AssetBundleManager.Instance;
				//BundlesNmaeとAssetNameの作成
				string bundleName = string.Format("area_bg_{0:D2}", area);
				// Example: area 3 and i = 0 give bundle area_bg_03 and asset texture_01; D2 pads
				// each number to two digits.
				string assetName = string.Format("texture_{0:D2}", i+1);

				DeviceConsole.Log("-SH-:ConstellationBg::SetTextures bundleName : " + bundleName);
				DeviceConsole.Log("-SH-:ConstellationBg::SetTextures assetName : " + assetName);

				texture.mainTexture = manager.GetAsset(bundleName, assetName) as Texture2D;
			}
		}

		// TweenAlphaを初期化する
		public void InitAnimation(int index){
			// tweenalphaはdisalbeでも設定ができる
			TweenAlpha tween = constellations[index].GetComponent<TweenAlpha>();
			tween.from = DISABLE_ALPHA;
			tween.to = 1f;
			tween.delay = 0;
			tween.enabled = false;

			UITexture texture = constellations[index].GetComponent<UITexture>();
			texture.alpha = DISABLE_ALPHA;
		}

		public void PlayAnimation(int index){
			TweenAlpha tween = constellations[index].GetComponent<TweenAlpha>();
			tween.enabled = true;
		}

		private void PushObjects(){
			for(int i=0; i<Consts.AREA_CONSTELLATION_COUNT; i++){
				GameObject obj = transform.FindChild("Texture" + (i+1)).gameObject;
				constellations.Add(obj);
			}
		}
	}
}
