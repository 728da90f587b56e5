using UnityEngine;
using ShanghaiLib;

namespace Obnedor
{
	/// <summary>
	/// ユーザーデータ関連のユーティリティ
	/// </summary>
	public sealed class UserDataUtil
	{
		public static DataManager GetDataManager()
		{
			return CommonManager.GetInstance().GetOptionManager<DataManager>();
		}

		public static ShanghaiStatus GetShanghaiStatus()
		{
			return GetDataManager().ShStatus;
		}

		public static bool IsSufficientStamina(int need)
		{
			return GetShanghaiStatus().StaminaCnt >= need;
		}

		public static bool IsSufficientCrystal(int need)
		{
			return GetShanghaiStatus().CrystalCnt >= need;
		}

		/// <summary>
		/// ランクアップで獲得するクリスタルピース: one piece for each rank gained.
		/// </summary>
		public static int CalcGetCrystalPiece(STAGE_RANK before, STAGE_RANK after)
		{
			return Mathf.Max((int)after - (int)before, 0);
		}

		/// <summary>
		/// 旧セーブデータのクリアランク: 0 when not cleared, else the rank of its score for the
		/// stage's tile count.
		/// </summary>
		public static int CalcStageClearRank(SaveData.StageData before, StageDataColumn stage)
		{
			if (!before.clear) {
				return 0;
			}
			int totalHai = ShanghaiManager.getHaiNumFromDatFile(stage.DatFile.bytes);
			return ShLib.CheckRank(totalHai, before.score);
		}

		/// <summary>
		/// 旧セーブデータのステージの経験値
		/// </summary>
		public static int CalcExp(SaveData.StageData before, StageDataColumn stage)
		{
			return Consts.EXPERIENCE_WITH_RANK_TABLE[CalcStageClearRank(before, stage)];
		}

		/// <summary>
		/// 旧セーブデータで購入済みのステージパック数
		/// </summary>
		public static int GetPurchaseStageCount()
		{
			int count = 0;
			foreach (bool purchased in new SaveData().Payments) {
				if (purchased) {
					count++;
				}
			}
			return count;
		}
	}
}
