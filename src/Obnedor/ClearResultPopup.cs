/*
 * Plays a three-step result effect as soon as ClearResult is assigned: the crystal piece count-up,
 * then the experience count-up, then the level effect. Each step is started from the previous
 * step's finish callback. isFinishDirection turns true when the last step finishes or when the
 * effect is skipped. OnClose reads it, so a close during the effect only skips to the end, and a
 * close after the effect closes the popup once.
 */
using UnityEngine;

namespace Obnedor
{
    /// <summary>
    /// 演出付きクリアリザルトポップアップクラス
    /// </summary>
    public class ClearResultPopup: SimplePopup
    {
        /// <summary>
        /// クリスタルのかけら増加演出UILabel
        /// </summary>
        [SerializeField]
        private CountUpLabel crystalPieceCountUpLabel;

        /// <summary>
        /// 経験値増加演出UILabel
        /// </summary>
        [SerializeField]
        private CountUpLabel experienceCountUpLabel;

        /// <summary>
        /// 麻雀レベル演出クラス
        /// </summary>
        [SerializeField]
        private ClearResultLevelDirection levelDirection;

        /// <summary>
        /// 演出に使用されるクリアリザルトデータ
        /// </summary>
        private ClearResultData clearResult;

        /// <summary>
        /// 演出が終了しているかどうか
        /// </summary>
        private bool isFinishDirection = false;

        /// <summary>
        /// ポップアップを閉じるボタンが押されているかどうか
        /// </summary>
        private bool isPushButton = false;

        /// <summary>
        /// クリアリザルトデータのプロパティ
        /// </summary>
        public ClearResultData ClearResult
        {
            get { return clearResult; }
            set
            {
                clearResult = value;
                // Assigning the data is what starts the effect chain.
                UpdateView();
            }
        }

        /// <summary>
        /// UI更新
        /// </summary>
        private void UpdateView()
        {
            crystalPieceCountUpLabel.MaxCount = ClearResult.CrystalPieceCount;
            // The experience value is the target of both the experience label and the level
            // effect.
            experienceCountUpLabel.MaxCount = ClearResult.GetExperience;
            levelDirection.GetLevelPoint = ClearResult.GetExperience;

            PlayCrystalPieceAnimation();
        }

        /// <summary>
        /// クリスタルのかけら演出開始
        /// </summary>
        private void PlayCrystalPieceAnimation()
        {
            crystalPieceCountUpLabel.PlayAnimation();
            // This finish callback starts the experience step. The same pattern links the
            // experience step to the level step, and the level step to the finished flag.
            crystalPieceCountUpLabel.FinishCountUpEvent = () =>
            {
                PlayExperienceAnimation();
            };
        }

        /// <summary>
        /// 経験値演出開始
        /// </summary>
        private void PlayExperienceAnimation()
        {
            experienceCountUpLabel.PlayAnimation();
            experienceCountUpLabel.FinishCountUpEvent = () =>
            {
                PlayLevelAnimation();
            };
        }

        /// <summary>
        /// 麻雀レベル演出開始
        /// </summary>
        private void PlayLevelAnimation()
        {
            levelDirection.PlayAnimation();
            levelDirection.FinishCountUpEvent = () =>
            {
                isFinishDirection = true;
            };
        }

        /// <summary>
        /// 演出スキップ
        /// </summary>
        private void OnSkipDirection()
        {
            // Every step is skipped at once, whichever step is playing, and the effect counts as
            // finished even if a later step had not started yet.
            crystalPieceCountUpLabel.Skip();
            experienceCountUpLabel.Skip();
            levelDirection.Skip();

            isFinishDirection = true;
        }

        /// <summary>
        /// ポップアップを閉じる
        /// </summary>
        public override void OnClose()
        {
            // Once the real close has begun, further close requests are ignored.
            if (isPushButton)
            {
                return;
            }

            if (!isFinishDirection)
            {
                //演出終了までスキップ
                OnSkipDirection();
            }
            else
            {
                isPushButton = true;
                base.OnClose();
            }
        }

        /// <summary>
        /// クリスタルへ変換ボタン
        /// </summary>
        private void OpenTradePopup()
        {
            TradePopup popup = PopupUtil.CreatePopup<TradePopup>();
            popup.OnCloseFinish = () =>
            {
                // Once the trade popup finishes closing, this calls the base close directly, which
                // bypasses this class's skip-or-close check.
                base.OnClose();
            };
        }
    }
}
