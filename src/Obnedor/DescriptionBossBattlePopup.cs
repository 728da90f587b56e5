/*
 * Introduces a boss battle. Area, StageIndex and QuestionCount must be set before Init. Init
 * writes the localized question count and places that area's and stage's boss prefab under
 * imageRoot, scaled down and playing. Closing the popup sends "ShowHaiView" to the Shanghai scene
 * manager once the close finishes.
 */
using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// ボス戦説明ポップアップクラス
	/// </summary>
	public class DescriptionBossBattlePopup : SimplePopup
	{
        /// <summary>
        /// 問題数ラベル
        /// </summary>
		[SerializeField] private UILabel questionCountLabel;

        /// <summary>
        /// ボスキャラクター画像用GameObject
        /// </summary>
		[SerializeField] private GameObject imageRoot;

		/// <summary>
		/// エリア
		/// </summary>
		public SELECTED_AREA Area
		{
			get;
			set;
		}

		/// <summary>
		/// ステージインデックス
		/// </summary>
		public int StageIndex
		{
			get;
			set;
		}

		/// <summary>
		/// 問題数
		/// </summary>
		public int QuestionCount
		{
			get;
			set;
		}

		/// <summary>
		/// ポップアップの初期化
		/// </summary>
		public void Init()
		{
			UpdateView();
		}

		/// <summary>
		/// ビュー更新
		/// </summary>
		private void UpdateView()
		{
			questionCountLabel.text = string.Format(Localization.Get("question_count"), QuestionCount);

			SetImage();
		}

		/// <summary>
		/// 画像設定
		/// </summary>
		private void SetImage()
		{
            BossAnimationControl controll = StageDataUtil.FindBossPrefab(imageRoot, Area, StageIndex);

            //ネズミＭレベルの時だけ画像位置補正
			if (Area == SELECTED_AREA.MOUSE && StageIndex == 25)
			{
                imageRoot.transform.localPosition = new Vector3(0f, 0f, 0f);
            }

            // The prefab is shown at 0.3 of its size on x and y. Its scale component is destroyed
            // after the scale is set, and then every animation is started.
            controll.transform.localScale = new Vector3(0.3f, 0.3f, 1f);
            controll.DestroyScaleComponent();
            controll.GotoPlayAll();
		}

		/// <summary>
		/// 「はじめる」ボタンを押したときの処理
		/// </summary>
		public override void OnClose()
		{
			// This replaces any earlier close callback, so every close of this popup starts the
			// game.
			OnCloseFinish = () => StartGame();
			base.OnClose();
		}

        /// <summary>
        /// ゲームスタート処理
        /// </summary>
		private void StartGame()
		{
			ShanghaiSceneManager shanghaiScene = ObnedorTools.FindObject<ShanghaiSceneManager>();
			// ShowHaiView is called by name with true as its argument. Unity logs an error at
			// runtime if no component on that object has a matching method.
			shanghaiScene.SendMessage("ShowHaiView", true);
		}
	}
}
