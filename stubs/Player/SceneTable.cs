// The Player's scene table: each scene name the game loads, with the components on the scene's root
// object, the children the scene file would hold (their components, whether they start active, and
// the tweens whose end a scene's animation reports by message), the array lengths, and the values
// the scene file gives their fields. A scene not listed here is reported and the run stays
// where it is.
using System;
using System.Collections.Generic;
using System.Linq;
using Obnedor;
using UnityEngine;

namespace Player
{
	static class SceneTable
	{
		internal const string First = "TheFirstDownload";

		internal sealed class Scene
		{
			internal Type[] Components;
			internal Child[] Children = new Child[0];
			internal Dictionary<string, int> Lengths = new Dictionary<string, int>();
			internal Dictionary<string, Func<object>> Values = new Dictionary<string, Func<object>>();

			internal Scene(params Type[] components) { Components = components; }
		}

		// A child of the root (a slash-separated path) with its components. A tween child plays
		// for Tween seconds when enabled, then sends the OnFinished messages, each "Method" to the
		// root or "child/path:Method" to a child, separated by ", ".
		internal sealed class Child
		{
			internal string Path;
			internal Type[] Components;
			internal bool Active = true;
			internal bool Enabled = true;
			internal float Tween;
			internal string OnFinished;
			internal Dictionary<string, Func<object>> Values = new Dictionary<string, Func<object>>();

			internal Child(string path, params Type[] components) { Path = path; Components = components; }
		}

		static Child[] Icons()
		{
			var icons = new List<Child>();
			for (int i = 0; i < 12; i++)
			{
				icons.Add(new Child("AreaIcon[" + i + "]", typeof(AreaIconCotrol), typeof(UIButtonScale2)));
				icons.Add(new Child("AreaIcon[" + i + "]/Lock") { Active = false });
			}
			return icons.ToArray();
		}

		static string[] BundleNames()
		{
			var names = new List<string> { "stage_bg", "ns_bg_c", "ns_bg_d", "ns_bg_sakura", "ns_bg_sea", "ns_bg_water_fall", "ns_bg_machupichu", "ns_bg_wall" };
			for (int area = 1; area <= 12; area++) names.Add(string.Format("area_bg_{0:D2}", area));
			return names.ToArray();
		}

		// The old stage list: one row a board layout.
		static Child[] LayoutColumns()
		{
			int[] tiles = { 8, 12, 16, 48, 72, 108, 144 };
			return tiles.Select((n, i) => new Child("column[" + i + "]", typeof(StageSelectColumn), typeof(BoxCollider))
			{
				Values = { { "datFile", () => Resources.Load(string.Format("Layouts/layout{0:D3}", n)) } },
			}).ToArray();
		}

		// The line effect a pair taken plays: a sprite-animation prefab, copied and never run itself.
		static object LineEffects() { return new[] { (GameObject)Resources.Load("Prefabs/Effect/Effect03") }; }

		internal static readonly Dictionary<string, Scene> Scenes = new Dictionary<string, Scene>
		{
			{ "TheFirstDownload", new Scene(typeof(TheFirstDownload)) },
			{ "Logo", new Scene(typeof(LogoSceneManager))
				{
					Children = new[]
					{
						new Child("logoTween", typeof(UISprite), typeof(TweenAlpha)) { Enabled = false, Tween = 2f, OnFinished = "OnFinishLogoAnimation" },
						new Child("trademark", typeof(TrademarkView), typeof(TweenAlpha)) { Active = false, Tween = 2f, OnFinished = "OnFinishTrademarkAnimation" },
						new Child("skipLabel", typeof(UILabel)) { Active = false },
					},
				}
			},
			{ "Title", new Scene(typeof(TitleSceneManager))
				{
					Children = new[]
					{
						new Child("titleAnimationController", typeof(TitleAnimationController)),
						new Child("titleAnimationController/startDirecting", typeof(TitleStartDirecting), typeof(BoxCollider), typeof(TweenAlpha)) { Tween = 3f, OnFinished = "titleAnimationController:OffAnimationSkip, FinishDirection" },
						new Child("titleAnimationController/startDirecting/Background", typeof(UITexture), typeof(TweenAlpha)) { Tween = 1f, OnFinished = "titleAnimationController/startDirecting:HideBackgrond" },
						new Child("titleAnimationController/companyLogo", typeof(UISprite), typeof(TweenPosition), typeof(TweenAlpha)),
						new Child("titleAnimationController/copyrightLogo", typeof(UISprite), typeof(TweenPosition), typeof(TweenAlpha)),
						new Child("titleBackground", typeof(TitleBackground)),
						new Child("tapToStart", typeof(UISprite), typeof(TitleStartTweener)),
						new Child("touchBlocker", typeof(TouchBlocker)) { Active = false },
						new Child("buttonViewAndroid") { Active = false },
						new Child("buttonViewIOS") { Active = false },
						new Child("titleButtons", typeof(TitleButtons)),
						new Child("titleButtons/helpArrow") { Active = false },
						new Child("commonMenuButton", typeof(CommonMenuButton), typeof(BoxCollider)),
					},
				}
			},
			{ "StageSelectVer2", new Scene(typeof(StageSelectVer2SceneManager), typeof(TutorialStageSelect), typeof(TutorialCleared), typeof(TutorialFinish))
				{
					Children = new[]
					{
						new Child("targetPanel", typeof(ClearStageSphereDirection)),
						new Child("constellationRoots[0]", typeof(UISprite), typeof(TweenAlpha)) { Enabled = false },
						new Child("constellationRoots[1]", typeof(UISprite), typeof(TweenAlpha)) { Enabled = false },
						new Child("constellationRoots[2]", typeof(UISprite), typeof(TweenAlpha)) { Enabled = false },
						new Child("constellationRoots[3]", typeof(UISprite), typeof(TweenAlpha)) { Enabled = false },
						new Child("constellationRoots[4]", typeof(UISprite), typeof(TweenAlpha)) { Enabled = false },
						new Child("bhPanel"),
						new Child("bhAnimation") { Active = false },
						new Child("loadingDisplay") { Active = false },
						new Child("areaArrow") { Active = false },
						new Child("touchBlocker") { Active = false },
						new Child("goTouchHere") { Active = false },
						new Child("goTouchHere/Arrow", typeof(UISprite)),
						new Child("goTouchHere/Touch", typeof(UISprite)),
						new Child("statusView", typeof(StageSelectStatusView)),
						new Child("statusView/levelView", typeof(LevelView)),
						new Child("statusView/levelView/levelLabel", typeof(UILabel)) { Active = false },
						new Child("statusView/levelView/levelNameSprite", typeof(UISprite)) { Active = false },
						new Child("statusView/levelView/prevLevelNameSprite", typeof(UISprite)) { Active = false },
						new Child("commonMenuButton", typeof(CommonMenuButton), typeof(BoxCollider)),
						new Child("statusView/areaNameViewJp", typeof(AreaNameView)) { Active = false },
						new Child("statusView/areaNameViewUs", typeof(AreaNameView)) { Active = false },
						new Child("statusView/crystalView/CristalFrame", typeof(UISprite)),
						new Child("statusView/crystalPieceView/CristalFrame", typeof(UISprite)),
					},
					Lengths = { { "constellationRoots", 5 } },
				}
			},
			{ "Shanghai", new Scene(typeof(ShanghaiSceneManager), typeof(TutorialMainGame))
				{
					Children = new[]
					{
						new Child("crystalPieceView", typeof(CrystalPieceView)) { Active = false },
						new Child("crystalPieceView/CristalFrame", typeof(UISprite)),
						new Child("unlockButtonSprite", typeof(UISprite), typeof(BoxCollider)),
						new Child("HidenCollider", typeof(BoxCollider)) { Active = false },
						new Child("GameOverFadeOut", typeof(UITexture)) { Active = false },
						new Child("BgRect", typeof(UITexture)) { Active = false },
						new Child("DrawRankUp") { Active = false },
						new Child("ScoreActivity") { Active = false },
						new Child("touchBlocker") { Active = false },
						new Child("commonMenuButton", typeof(CommonMenuButton), typeof(BoxCollider)),
					},
					Lengths = { { "gameSE", 1 }, { "ScoreStars", 3 } },
					Values = { { "effectBase", LineEffects } },
				}
			},
			{ "ShanghaiMini", new Scene(typeof(ShanghaiMiniSceneManager))
				{
					Children = new[]
					{
						new Child("HidenCollider", typeof(BoxCollider)) { Active = false },
						new Child("Tezumari") { Active = false },
						new Child("commonMenuButton", typeof(CommonMenuButton), typeof(BoxCollider)),
					},
					Lengths = { { "targetPanel", 4 }, { "gameSE", 1 } },
					Values = { { "effectBase", LineEffects } },
				}
			},
			{ "LoadAssetBundle", new Scene(typeof(LoadAssetBundleSceneManager))
				{
					Children = new[] { new Child("loadAssetBundleView", typeof(LoadAssetBundleView)) },
					Values = { { "loadAssetBundleNames", BundleNames } },
				}
			},
			{ "Debug", new Scene(typeof(DebugSceneManager)) },
			{ "OldVersionStageSelect", new Scene(typeof(OldVersionStageSelectSceneManager)) { Children = LayoutColumns() } },
			{ "ns_bg_a_all", new Scene(typeof(ModelBgAScene)) },
			{ "ns_bg_sakura_all", new Scene(typeof(ModelBgSakuraScene)) },
			{ "ns_bg_d_all", new Scene(typeof(ModelBgDScene)) },
			{ "Sea", new Scene(typeof(ModelBgSeaScene)) },
			{ "ns_bg_c_all", new Scene(typeof(ModelBgCScene)) },
			{ "WaterFall", new Scene(typeof(ModelBgWaterFallScene)) },
			{ "machupichu", new Scene(typeof(ModelBgMachupichuScene)) },
			{ "wall", new Scene(typeof(ModelBgWallScene)) },
			{ "ns_bg_b_all", new Scene(typeof(ModelBgBScene)) },
			{ "ns_bg_bh_all", new Scene() },
			{ "ns_bg_boss_beginner", new Scene() },
			{ "AreaSelect", new Scene(typeof(AreaSelectSceneManager), typeof(TutorialAreaSelect))
				{
					Children = Icons(),
					Lengths = { { "AreaIcon", 12 } },
				}
			},
		};
	}
}
