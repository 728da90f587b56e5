/*
 * Maps stage numbers and selected areas to stage-select visuals, rank text and boss prefabs.
 * Several methods rebuild the same constellation boundaries: with C as CONSTELLATION_STAGE_COUNT,
 * the boss of block i sits at C × (i + 1), shifted by EXTRA_MOUSE_AREA_STAGE_COUNT when the area
 * is MOUSE. IsBossStage, IsSemiBossStage, CalcConstellationColor and GetConstellationIndex(int)
 * read the area from DataManager, while CalcConstellationIndex takes it as a parameter. Area enum
 * values are matched against single bits, and the bit position becomes the index used for area
 * names, sprite names and boss prefab folders.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Obnedor
{
    public sealed class StageDataUtil
    {
        /// <summary>
        /// Twelve localization keys indexed by the bit position from
        /// GetConstellationIndex(SELECTED_AREA). An index of 12 or more makes GetAreaName throw
        /// IndexOutOfRangeException.
        /// </summary>
        static readonly string[] Constellations = {
            "area_aries", "area_taurus", "area_gemini", "area_cancer",
            "area_leo", "area_virgo", "area_libra", "area_scorpio",
            "area_sagittarius", "area_capricorn", "area_aquarius", "area_pisces"};     //星座名の配列

        // 各星座ごとの未クリア時のステージ球の色
        static readonly Color[] deactiveSphereColorTable = {
                        new Color(1.0f, 1.0f, 0.09f), // 1-20
                        new Color(1, 0.5f, 1), // 21-40
                        new Color(0, 1, 0), // 41-60
                        new Color(1, 0.3f, 0.4f), // 61-80
                        new Color(0, 1, 0.62f) }; // 81-100

        /// <summary>
        /// Keys are ranks 0 to 3, and rank 0 maps to an empty name. GetClearSphereSpriteName throws
        /// KeyNotFoundException for any other rank.
        /// </summary>
        static readonly Dictionary<int, string> rankSpriteNameMap = new Dictionary<int, string> {
                        {0, string.Empty },
                        {3, "stage_select_button_level_s"},
                        {2, "stage_select_button_level_a"},
                        {1, "stage_select_button_on"}
        };

        /// <summary>
        /// Resource folder that holds every sphere prefab name chosen below.
        /// </summary>
        const string STAGE_SPHERE_PREFAB_ROOT_PATH = "Prefabs/UI/StageSelect/StageSphere";

        public static StageSphereBase CreateStageSphere(StageDataColumn stageData, GameObject parent)
        {
            // ステージ球の種別を特定する
            bool isSpecial = (stageData.isCurrent || stageData.isCleared || stageData.isLock);

            string prefabName = string.Empty;
            // Inside the special branch the priority is cleared, then locked, then boss, then
            // current, so a current boss stage gets BossStageSphere and a cleared boss gets
            // ClearStageSphere. Reaching the last test implies isCurrent is true, so prefabName is
            // always set.
            if (isSpecial)
            {
                if (stageData.isCleared)
                {
                    prefabName = "ClearStageSphere";
                }
                else if (stageData.isLock)
                {
                    prefabName = "WhiteHoleStageSphere";
                }
                else if (IsBossStage(stageData.StageNum))
                {
                    prefabName = "BossStageSphere";
                }
                else if (stageData.isCurrent)
                {
                    prefabName = "CurrentStageSphere";
                }
            }
            else
            {
                // A stage that is neither current, cleared nor locked still shows the boss sphere
                // on a boss stage; every other such stage shows DeactiveStageSphere.
                if (IsBossStage(stageData.StageNum))
                {
                    prefabName = "BossStageSphere";
                }
                else
                {
                    prefabName = "DeactiveStageSphere";
                }
            }

            return CreateStageSphere(prefabName, parent);
        }

        public static StageSphereBase CreateStageSphere(string prefabName, GameObject parent)
        {
            // Loads the prefab at the root path plus '/' plus prefabName from Resources, as a
            // child of parent.
            return ObnedorTools.CreateFromResourcePrefabInParent<StageSphereBase>(STAGE_SPHERE_PREFAB_ROOT_PATH + '/' + prefabName, parent);
        }

        /// <summary>
        /// ボスステージかどうかを判定する
        /// </summary>
        /// <param name="stageNum">1～100</param>
        /// <returns>true:ボス、false:雑魚</returns>
        public static bool IsBossStage(int stageNum)
        {
            DataManager dataManager = UserDataUtil.GetDataManager();

            int addStageNum = 0;

            if( dataManager.CurrentArea == SELECTED_AREA.MOUSE)
            {
                // ネズミ番の場合は６～１００を扱うため、ボスの番号を変更する。
                addStageNum = Consts.EXTRA_MOUSE_AREA_STAGE_COUNT;
            }

            for (int i = 0; i < Consts.AREA_CONSTELLATION_COUNT; ++i)
            {
                // Bosses sit at C, 2C, 3C and so on for AREA_CONSTELLATION_COUNT blocks, each
                // shifted by the mouse offset. With C at 20, five blocks and no offset, the bosses
                // are stages 20, 40, 60, 80 and 100, which matches the ranges noted on the color
                // table.
                int bossNum = Consts.CONSTELLATION_STAGE_COUNT + (Consts.CONSTELLATION_STAGE_COUNT * i) + addStageNum;
                if (stageNum == bossNum) { return true; }
            }

            return false;
        }

        public static bool IsSemiBossStage(int stageNum)
        {
            DataManager dataManager = UserDataUtil.GetDataManager();

            int addStageNum = 0;

            if (dataManager.CurrentArea == SELECTED_AREA.MOUSE)
            {
                // ネズミ番の場合は６～１００を扱うため、ボスの番号を変更する。
                addStageNum = Consts.EXTRA_MOUSE_AREA_STAGE_COUNT;
            }

            for (int i = 0; i < Consts.AREA_CONSTELLATION_COUNT; ++i)
            {
                int bossNum = Consts.CONSTELLATION_STAGE_COUNT + (Consts.CONSTELLATION_STAGE_COUNT * i) + addStageNum;
                // For each boss, the multiples of 5 from 5 up to 5 × (bossNum / 5 − 1) count;
                // bossNum 20 gives 5, 10 and 15. These multiples are not shifted by the mouse
                // offset, and because every block is checked, the largest boss number sets the
                // upper bound.
                for (int j = 0, limit = (bossNum / 5) - 1; j < limit; ++j)
                {
                    int semiBossNum = 5 + (5 * j);
                    if (stageNum == semiBossNum) { return true; }
                }
            }

            return false;
        }

        /// <summary>
        /// ステージ番号から星座インデックスを計算する
        /// </summary>
        /// <param name="area">星座</param>
        /// <param name="stageNum">ステージ番号</param>
        /// <returns>星座インデックス (0～4)</returns>
        public static int CalcConstellationIndex(SELECTED_AREA area, int stageNum)
        {
            int addStageNum = 0;

            if( area == SELECTED_AREA.MOUSE)
            {
                // ネズミ番の場合は６～１００を扱うため、ボスの番号を変更する。
                addStageNum = Consts.EXTRA_MOUSE_AREA_STAGE_COUNT;
            }

            for (int i = 0; i < Consts.AREA_CONSTELLATION_COUNT; ++i)
            {
                int bossNum = Consts.CONSTELLATION_STAGE_COUNT + (Consts.CONSTELLATION_STAGE_COUNT * i) + addStageNum;
                // Returns the first block whose boss number is at or above stageNum; with C at 20
                // and no offset, stage 21 gives 1. Stages past the last boss fall through to 4.
                if (stageNum <= bossNum) { return i; }
            }

            return 4;
        }

        public static string GetClearSphereSpriteName(int rank)
        {
            // The dictionary indexer throws for ranks outside 0 to 3.
            return rankSpriteNameMap[rank];
        }

        /// <summary>
        /// 星座インデックス毎の色を計算する
        /// </summary>
        /// <param name="stageNum">1～100</param>
        /// <returns>Color</returns>
        public static Color CalcConstellationColor(int stageNum)
        {
            DataManager dataManager = UserDataUtil.GetDataManager();

            int addStageNum = 0;

            if( dataManager.CurrentArea == SELECTED_AREA.MOUSE )
            {
                // ネズミ番の場合は６～１００を扱うため、ボスの番号を変更する。
                addStageNum = Consts.EXTRA_MOUSE_AREA_STAGE_COUNT;
            }

            // Bounded by the color table's length rather than by AREA_CONSTELLATION_COUNT. A stage
            // beyond the last covered boss throws ArgumentOutOfRangeException instead of falling
            // back to an index.
            for (int i = 0; i < deactiveSphereColorTable.Length; ++i)
            {
                int bossNum = Consts.CONSTELLATION_STAGE_COUNT + (Consts.CONSTELLATION_STAGE_COUNT * i) + addStageNum;
                if (stageNum <= bossNum)
                {
                    return deactiveSphereColorTable[i];
                }
            }

            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// 選択されている星座から星座名を取得する
        /// </summary>
        /// <param name="selectArea">選択した星座</param>
        /// <returns>星座名</returns>
        public static string GetAreaName(SELECTED_AREA selectArea)
        {
            // NON is rejected before the lookup. Any other value that matches no bit maps to index
            // 0 and shows the first constellation.
            if (selectArea == SELECTED_AREA.NON) { throw new ArgumentException("Exception : SELECTED_AREA was NON."); }

            int currentAreaIndex = GetConstellationIndex(selectArea);
            return Localization.Get(Constellations[currentAreaIndex]);
        }

        /// <summary>
        /// 星座名に対応する画像ファイル名を取得する
        /// </summary>
        /// <param name="selectArea">選択した星座</param>
        /// <returns>星座名に対応する画像ファイル名</returns>
        public static string GetConstellationSpriteName(SELECTED_AREA selectArea)
        {
            if (selectArea == SELECTED_AREA.NON) { throw new ArgumentException("Exception : SELECTED_AREA was NON."); }

            int currentAreaIndex = GetConstellationIndex(selectArea);
            // D3 pads the index to three digits, so index 3 becomes "stage_select_area_003".
            return string.Format("stage_select_area_{0:D3}", currentAreaIndex);
        }

        /// <summary>
        /// 選択した星座の番号を取得する
        /// </summary>
        /// <returns>星座の番号</returns>
        public static int GetConstellationIndex(SELECTED_AREA selectArea)
        {
            int currentAreaIndex = 0;
            // Finds the bit position of a single-flag area value; for example, (SELECTED_AREA)(1
            // << 3) returns 3. A value matching none of the first CHINESE_ZODIAC_COUNT bits,
            // including a combination of flags, returns 0.
            for (int i = 0; i < Consts.CHINESE_ZODIAC_COUNT; ++i)
            {
                if (selectArea == (SELECTED_AREA)(1 << i))
                {
                    currentAreaIndex = i;
                    break;
                }
            }
            return currentAreaIndex;
        }

        public static int GetConstellationIndex(int stageNum)
        {
            // Negative stage numbers throw, while zero passes and lands in block 0.
            if (stageNum < 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            DataManager dataManager = UserDataUtil.GetDataManager();

            int addStageNum = 0;

            if (dataManager.CurrentArea == SELECTED_AREA.MOUSE)
            {
                // ネズミ番の場合は６～１００を扱うため、ボスの番号を変更する。
                addStageNum = Consts.EXTRA_MOUSE_AREA_STAGE_COUNT;
            }

            for (int i = 0; i < Consts.AREA_CONSTELLATION_COUNT; ++i)
            {
                int bossNum = Consts.CONSTELLATION_STAGE_COUNT + (Consts.CONSTELLATION_STAGE_COUNT * i) + addStageNum;
                if (stageNum <= bossNum)
                {
                    return i;
                }
            }

            // Any stage past the last boss bound maps to 4 rather than throwing.
            return 4;
        }

        /// <summary>
        /// ランクの文字列を取得する
        /// </summary>
        /// <returns>ランクの文字列</returns>
        public static string GetRankString(STAGE_RANK stageRank)
        {
            string rankString = string.Empty;
            // NON shows as a dash, and any STAGE_RANK value not listed throws ArgumentException.
            switch(stageRank)
            {
                case STAGE_RANK.NON:
                    rankString = "-";
                    break;
                case STAGE_RANK.B:
                    rankString = "B";
                    break;
                case STAGE_RANK.A:
                    rankString = "A";
                    break;
                case STAGE_RANK.S:
                    rankString = "S";
                    break;
                default:
                    throw new ArgumentException();
            }
            return rankString;
        }

        public static BossAnimationControl FindBossPrefab( GameObject bosstexture, SELECTED_AREA sel_area, int Stagenum )
        {
            string P_path = string.Empty;
            // Sixty names with keys 0 to 59, looked up below by num, and the dictionary is rebuilt
            // on every call. Every fifth entry, at keys 4, 9, 14 and on, names an area's own
            // constellation, in the same order as Constellations.
            Dictionary<int, string> B_Name = new Dictionary<int, string>()
            {
                { 0, "HydraAnimation" },        //うみへび座の演出
				{ 1, "CraterAnimation" },        //コップ座
				{ 2, "CorvusAnimation" },        //からす座
				{ 3, "LynxAnimation" },        //やまねこ座
				{ 4, "AriesAnimation" },            //おひつじ座
				{ 5, "BootesAnimation"},//うしかい座
				{ 6, "CanisVenaticAnimation"},//りょうけん座
				{ 7, "CoronaBorealisAnimation"},//かんむり座
				{ 8, "HerculesAnimation"},//ヘルクレス座
				{ 9, "TaurusAnimation"},            //おうし座
				{ 10, "CanisMajorAnimation"},//おおいぬ座
				{ 11, "EridanusAnimation"}, //エリダヌス座
				{ 12, "OrionAnimation"},//オリオン座
				{ 13, "LepusAnimation"},//うさぎ座
				{ 14, "GeminiAnimation"},            //ふたご座
				{ 15, "SagittaAnimation"},//や座
				{ 16, "HydrusAnimation"},//みずへび座
				{ 17, "ChamaeleonAnimation"},//カメレオン座
				{ 18, "PiscisAustrinusAnimation"},//みなみのうお座
				{ 19, "CancerAnimation"},            //かに座
				{ 20, "LeoMinorAnimation"},//こじし座
				{ 21, "CamelopardalisAnimation"},//きりん座
				{ 22, "UrsaMinorAnimation"},//こぐま座
				{ 23, "UrsaMajorAnimation"},//おおぐま座
				{ 24, "LeoAnimation"},            //しし座
				{ 25, "PhoenixAnimation"},//ほうおう座
				{ 26, "ApusAnimation"},//ふうちょう座
				{ 27, "TucanaAnimation"},//きょしちょう座
				{ 28, "ArgoNavisAnimation"},//アルゴ座
				{ 29, "VirgoAnimation"},            //おとめ座
				{ 30, "CassiopeiaAnimation"},//カシオペア座
				{ 31, "VolansAnimation"},//とびうお座
				{ 32, "CygnusAnimation"},//はくちょう座
				{ 33, "CepheusAnimation"},//ケフェウス座
				{ 34, "LibraAnimation"},            //てんびん座
				{ 35, "PavoAnimation"},//くじゃく座
				{ 36, "CentaurusAnimation"},//ケンタウルス座
				{ 37, "LupusAnimation"},//おおかみ座
				{ 38, "AndromedaAnimation"},//アンドロメダ座
				{ 39, "ScorpiusAnimation"},         //さそり座
				{ 40, "CanisMinorAnimation"},//こいぬ座
				{ 41, "VulpeculaAnimation"},//こぎつね座
				{ 42, "AurigaAnimation"},//ぎょしゃ座
				{ 43, "MonocerosAnimation"},//いっかくじゅう座
				{ 44, "SagittariusAnimation"},//いて座
				{ 45, "ScutumAnimation"},//たて座
				{ 46, "ColumbaAnimation"},//はと座
				{ 47, "OphiuchusAnimation"},//へびつかい座
				{ 48, "SerpensAnimation"},//へび座
				{ 49, "CapricornusAnimation"},        //やぎ座
				{ 50, "AquilaAnimation" },//わし座
				{ 51, "DelphinusAnimation" },//いるか座
				{ 52, "EquuleusAnimation" },//こうま座
				{ 53, "PegasusAnimation" },//ペガスス座
				{ 54, "AquariusAnimation" },    //みずがめ座
				{ 55, "DoradoAnimation" },//かじき座
				{ 56, "PerseusAnimation" },//ペルセウス座
				{ 57, "GrusAnimation" },//つる座
				{ 58, "CetusAnimation" },//くじら座
				{ 59, "PiscesAnimation" },          //うお座
			};

            int num = 0;
            // The area's bit position chooses the prefab folder and, outside MOUSE, which range of
            // keys num falls into.
            int Constellations_INDEX = StageDataUtil.GetConstellationIndex(sel_area);

            if( sel_area == SELECTED_AREA.MOUSE)
            {
                // For MOUSE the offset is removed before dividing and no area term is added. With
                // C at 20 and an offset of 5, stage 45 gives (45 − 5) / 20 − 1 = 1.
                num = (Stagenum - Consts.EXTRA_MOUSE_AREA_STAGE_COUNT) / Consts.CONSTELLATION_STAGE_COUNT - 1;
            }
            else
            {
                // Otherwise num is the block within the area plus index ×
                // AREA_CONSTELLATION_COUNT. With C at 20 and five blocks per area, stage 40 in
                // area index 1 gives 40 / 20 − 1 + 5 = 6. Integer division means a non-boss stage
                // maps to the block below, and a num outside 0 to 59 throws KeyNotFoundException
                // at the lookup.
                num = Stagenum / Consts.CONSTELLATION_STAGE_COUNT - 1 + (Constellations_INDEX * Consts.AREA_CONSTELLATION_COUNT);
            }

            //場所
            string directory = string.Format("BossArea{0:D2}/", Constellations_INDEX + 1);

            // The folder is "BossArea" plus the area index plus one, padded to two digits, so
            // index 0 loads from "BossArea01/".
            P_path = "Prefabs/Shanghai/BossAnimation/" + directory + B_Name[num];
            // Created under bosstexture. SetTextures then runs for every case except area index 0
            // with stage 25.
            BossAnimationControl bossanimation = ObnedorTools.CreateFromResourcePrefabInParent<BossAnimationControl>(P_path, bosstexture);


            // 物陰では処理しない。
            if ( Constellations_INDEX > 0 || Stagenum != 25  )
            {
                // 都合上、使う側で判定させる。
                bossanimation.SetTextures(Constellations_INDEX, Stagenum);
            }

            // Returned whether or not SetTextures ran, so callers receive the instance in both
            // cases.
            return bossanimation;


        }
    }
}
