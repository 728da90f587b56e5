/*
 * Snapshot of one stage clear result, computed entirely in the constructor from the new score, the
 * previous best and the ranks before and after the clear. Best score and best rank are the larger
 * of old and new. Crystal pieces come from UserDataUtil, base experience from a table indexed by
 * the new rank, and rank-up experience from the difference of two Rank2Point entries. No value
 * changes after construction.
 */
using UnityEngine;

namespace Obnedor
{
    public sealed class ClearResultData
    {
        // 新記録を出したかどうか
        public bool IsNewRecord { get; private set; }

        // 今回の得点
        public int CurrentScore { get; private set; }

        // 今回の得点も含めた全試行でのベストスコア
        public int CurrentBestScore { get; private set; }

        // もともとのベストスコア
        public int PrevBestScore { get; private set; }

        // ステージランク
        public STAGE_RANK BeforeRank { get; private set; }
        public STAGE_RANK AfterRank { get; private set; }
        public STAGE_RANK BestRank { get; private set; }

        // ランクアップで増えたクリスタルピースの数
        public int CrystalPieceCount { get; private set; }
        
        // ステージクリアのランクから経験値を算出
        public int Experience { get; private set; }
        
        // ランクアップで獲得した経験値（ボーナス込み）
        public int GetExperience { get; private set; }

        public ClearResultData(bool isNewRecored, int currentScore, int prevBestScore, STAGE_RANK beforeRank, STAGE_RANK afterRank)
        {
            IsNewRecord = isNewRecored;
            CurrentScore = currentScore;
            CurrentBestScore = Mathf.Max(currentScore, prevBestScore);
            PrevBestScore = prevBestScore;
            BeforeRank = beforeRank;
            AfterRank = afterRank;
            // Relies on STAGE_RANK values growing with better ranks, so a lower after-rank keeps
            // the earlier best.
            BestRank = (STAGE_RANK)Mathf.Max((int)beforeRank, (int)afterRank);
            CrystalPieceCount = UserDataUtil.CalcGetCrystalPiece(beforeRank, afterRank);
            // The integer value of afterRank is the table index, so the table needs an entry for
            // every rank value passed in.
            Experience = Consts.EXPERIENCE_WITH_RANK_TABLE[(int)afterRank];
            GetExperience = CalcGetExperience(beforeRank, afterRank);
        }

        // ランクアップで獲得した経験値
        private int CalcGetExperience( STAGE_RANK before, STAGE_RANK after )
        {
            // Only upward moves pay out. From NONE the pair gives the full point value of the new
            // rank; otherwise it gives the gap between the two ranks' points, e.g. B to S gives
            // Rank2Point[S] minus Rank2Point[B].
            if( before == STAGE_RANK.NONE && after == STAGE_RANK.B )
            {
                return ShLib.Rank2Point[ STAGE_RANK.B ];
            }
            if( before == STAGE_RANK.NONE && after == STAGE_RANK.A )
            {
                return ShLib.Rank2Point[ STAGE_RANK.A ];
            }
            if( before == STAGE_RANK.NONE && after == STAGE_RANK.S )
            {
                return ShLib.Rank2Point[ STAGE_RANK.S ];
            }
            if( before == STAGE_RANK.B && after == STAGE_RANK.A )
            {
                return ( ShLib.Rank2Point[ STAGE_RANK.A ] - ShLib.Rank2Point[ STAGE_RANK.B ] );
            }
            if( before == STAGE_RANK.B && after == STAGE_RANK.S )
            {
                return ( ShLib.Rank2Point[ STAGE_RANK.S ] - ShLib.Rank2Point[ STAGE_RANK.B ] );
            }
            if( before == STAGE_RANK.A && after == STAGE_RANK.S )
            {
                return ( ShLib.Rank2Point[ STAGE_RANK.S ] - ShLib.Rank2Point[ STAGE_RANK.A ] );
            }
            // Equal ranks, drops and any pair not listed above give no experience.
            return 0;
        }

        // ランクが上がったかどうか
        public bool IsUpdateRank()
        {
            return ( AfterRank > BeforeRank );
        }
    }
}
