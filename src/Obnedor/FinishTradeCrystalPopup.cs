/*
 * Shows the crystal and piece counts before and after a trade, read from four static fields that
 * must be filled before the popup's Start runs. In the Shanghai scene with the piece confirmation
 * disabled, Start also picks what opens after closing, based on the scene's SelectMenu. Retry
 * leads to the retry popup, and Undo leads back to the deadlock popup while the board is
 * deadlocked.
 */
using UnityEngine;

namespace Obnedor
{
    /// <summary>
    /// クリスタルトレード完了ポップアップ
    /// </summary>
    public class FinishTradeCrystalPopup : SimpleTwoButtonPopup
    {
        /// <summary>
        /// トレード直前のクリスタル数
        /// </summary>
        public static int beforeCrystalCnt;
        /// <summary>
        /// トレード直前のクリスタルのかけら数
        /// </summary>
        public static int beforeCrystalPieceCnt;
        /// <summary>
        /// トレード直後のクリスタル数
        /// </summary>
        public static int afterCrystalCnt;
        /// <summary>
        /// トレード直後のクリスタルのかけら数
        /// </summary>
        public static int afterCrystalPieceCnt;

        /// <summary>
        /// トレード前クリスタル数view
        /// </summary>
        [SerializeField]
        protected CrystalView beforeCrystalView;
        /// <summary>
        /// トレード後クリスタル数view
        /// </summary>
        [SerializeField]
        protected CrystalView afterCrystalView;
        
        /// <summary>
        /// トレード前クリスタルのかけら数view
        /// </summary>
        [SerializeField]
        protected CrystalPieceView beforeCrystalPieceView;
        
        /// <summary>
        /// トレード後クリスタルのかけら数view
        /// </summary>
        [SerializeField]
        protected CrystalPieceView afterCrystalPieceView;

        /// <summary>
        /// ボタンが押されているかどうか
        /// </summary>
        protected bool isPushButton = false;

        /// <summary>
        /// 開始時
        /// </summary>
        protected override void Start()
        {
            base.Start();

            // The close callback is chosen before the view is drawn. In every case not handled
            // there, OnCloseFinish keeps the value it already had.
            SetCloseFunction();

            UpdateView();
        }

        /// <summary>
        /// ポップアップを閉じた後の処理を設定する
        /// </summary>
        private void SetCloseFunction()
        {
            // Compares the name of the currently loaded scene.
            if (Application.loadedLevelName == "Shanghai")
            {
                ShanghaiSceneManager scene = ObnedorTools.FindObject<ShanghaiSceneManager>();
                bool isDisablePopup = PlayerPrefsManager.IsDisableUseCrystalPiecePopup();

                if (isDisablePopup)
                {
                    switch (scene.SelectMenu)
                    {
                        case MainGameMenu.ButtonType.Retry:
                            OnCloseFinish = () =>
                            {
                                RetryPopup popup = PopupUtil.CreatePopup<RetryPopup>();
                            };
                            break;
                        case MainGameMenu.ButtonType.Undo:
                            // Undo reopens the deadlock popup only while the scene reports a
                            // deadlock. Otherwise nothing extra opens after the close.
                            if (scene.IsDeadlocked)
                            {
                                OnCloseFinish = () =>
                                {
                                    DeadlockPopup popup = PopupUtil.CreatePopup<DeadlockPopup>();
                                };
                            }
                            break;
                        default:
                            break;
                    }
                }

            }

        }

        /// <summary>
        /// アップデート
        /// </summary>
        public virtual void UpdateView()
        {
            // The counts come from the static fields at draw time rather than being passed in, so
            // a redraw shows whatever values they hold at that moment.
            beforeCrystalView.CrystalCount = beforeCrystalCnt;
            beforeCrystalPieceView.CrystalPieceCount = beforeCrystalPieceCnt;
            afterCrystalView.CrystalCount = afterCrystalCnt;
            afterCrystalPieceView.CrystalPieceCount = afterCrystalPieceCnt;
        }
    }
}
