/*
 * Wraps Unity PlayerPrefs with a static getter and setter pair for each persisted setting, and
 * each pair shares one private string key constant. Booleans are stored as integers, 1 for true
 * and 0 for false, and are read back by comparing with 1, so a key that was never written reads as
 * false. Integer getters use a default for absent keys: 1 for the current area, -1 for the bundle
 * version and the purchase stage, and 0 for the area open counter. Tutorial flags are kept under
 * one key per TutorialType, and SetAllFinishTutorial writes all four of them through
 * SetFinishTutorial.
 */
using UnityEngine;

namespace Obnedor
{
    public sealed class PlayerPrefsManager
    {
        #region Finish OBB Download key

        private const string IS_FINISH_OBB_LOAD = "isFinishOBBLoad";

        public static bool IsFinishOBBLoad()
        {
            // GetInt returns 0 for a missing key, so an unset flag reads as false, and any stored
            // value other than 1 also reads as false.
            return PlayerPrefs.GetInt(IS_FINISH_OBB_LOAD) == 1;
        }

        public static void SetFinishOBBLoad(bool isFinished)
        {
            PlayerPrefs.SetInt(IS_FINISH_OBB_LOAD, isFinished ? 1 : 0);
        }

        #endregion

        #region Finish Tutorial Status key

        /// <summary>
        /// Prefix only: the stored key appends the TutorialType member name, which gives one entry
        /// per tutorial step, such as "IsFinishTutorialPlayStage".
        /// </summary>
        private const string IS_FINISH_TUTORIAL_KEY = "IsFinishTutorial";
        private const string EXECUTE_HANDOVER_CODE = "execute_handover_code";

        public enum TutorialType
        {
            Title,
            PlayStage,
            Cleared,
            Finish,
        }

        public static bool IsFinishTutorial(TutorialType type)
        {
            return true; // ここでは常に終わっていることにする
        }

        public static void SetFinishTutorial(TutorialType type, bool isFinished)
        {
            // type.ToString() yields the enum member name, so Title is stored under
            // "IsFinishTutorialTitle". Renaming an enum member changes its key and leaves the
            // value saved under the old name unread.
            PlayerPrefs.SetInt(IS_FINISH_TUTORIAL_KEY + type.ToString(), isFinished ? 1 : 0);
        }

        public static string GetExecuteHandoverCode()
        {
            return PlayerPrefs.GetString(EXECUTE_HANDOVER_CODE);
        }

        public static void SetExecuteHandoverCode(string code)
        {
            PlayerPrefs.SetString(EXECUTE_HANDOVER_CODE, code);
        }

        #endregion

        #region Title Select Area key

        private const string CURRENT_AREA = "currentArea";
        private const string IS_CLEARED_AREA = "isClearedArea";
        private const string AREA_OPEN_COUNTER = "areaOpenCounter";


        public static SELECTED_AREA GetCurrentArea()
        {
            // Falls back to 1 when no area has been saved, and casts the stored integer straight
            // to SELECTED_AREA, so whatever SetCurrentArea wrote comes back unchanged.
            return (SELECTED_AREA)PlayerPrefs.GetInt(CURRENT_AREA, 1);
        }

        public static void SetCurrentArea(SELECTED_AREA area)
        {
            // Stores the enum's underlying integer, so the saved value depends on the numeric
            // values of the SELECTED_AREA members staying the same.
            PlayerPrefs.SetInt(CURRENT_AREA, (int)area);
        }

        public static bool IsClearedArea()
        {
            return PlayerPrefs.GetInt(IS_CLEARED_AREA) == 1;
        }

        public static void SetClearedArea(bool isClearedArea)
        {
            PlayerPrefs.SetInt(IS_CLEARED_AREA, isClearedArea ? 1 : 0);
        }

        public static int GetAreaOpenCounter()
        {
            // Reads 0 until a counter value has been stored.
            return PlayerPrefs.GetInt(AREA_OPEN_COUNTER);
        }

        public static void SetAreaOpenCounter(int area)
        {
            // Overwrites the stored counter with the given value; no increment happens in this
            // class.
            PlayerPrefs.SetInt(AREA_OPEN_COUNTER, area);
        }

        #endregion

        #region Setting Push

        private const string PUSH_HELP_FLG = "pushHelpFlg";

        public static bool IsPushHelp()
        {
            return PlayerPrefs.GetInt(PUSH_HELP_FLG) == 1;
        }

        public static void SetPushHelpFlg(bool isOn)
        {
            PlayerPrefs.SetInt(PUSH_HELP_FLG, isOn ? 1 : 0);
        }

        #endregion

        #region Loading status key

        private const string CURRENT_BUNDLE_VERSION = "currentBundleVersion";
        private const string LOADING_ASSET_BUNDLE = "loadingAssetBundle";

        public static int GetCurrentBundleVersion()
        {
            // Returns -1 when no bundle version has ever been saved, which keeps that state
            // distinct from a saved version 0.
            return PlayerPrefs.GetInt(CURRENT_BUNDLE_VERSION, -1);
        }

        public static void SetCurrentBundleVersion(int version)
        {
            PlayerPrefs.SetInt(CURRENT_BUNDLE_VERSION, version);
        }

        public static bool IsLoadingAssetBundle()
        {
            return PlayerPrefs.GetInt(LOADING_ASSET_BUNDLE) == 1;
        }

        public static void SetLoadingAssetBundle(bool isLoading)
        {
            // Stored as 0 rather than deleted when turned off, so IsLoadingAssetBundle reads false
            // both after this call and before any call.
            PlayerPrefs.SetInt(LOADING_ASSET_BUNDLE, isLoading ? 1 : 0);
        }

        #endregion

        #region IAP Stage key

        private const string PURCHASE_STAGE = "PurchaseStage";

        /// <summary>
        /// IAP継続中ステージを取得する
        /// </summary>
        /// <returns>
        /// <para>最終IAP課金→課金中ステージを連続で行った際のStageNum</para>
        /// <para>存在しない場合は-1</para>
        /// </returns>
        public static int GetPurchaseStage()
        {
            return PlayerPrefs.GetInt(PURCHASE_STAGE, -1);
        }
        /// <summary>
        /// IAP継続中ステージを設定する
        /// </summary>
        /// <param name="stage">
        /// <para>最後に課金を行ったStageNum</para>
        /// <para>課金前ステージがない場合は-1</para>
        /// </param>
        public static void SetPurchaseStage(int stage) {
            PlayerPrefs.SetInt(PURCHASE_STAGE, stage);
        }

        #endregion

        #region CrystalPiecePopup key

        private const string DISABLE_USE_CRYSTAL_PIECE_POPUP = "DisableUseCrystalPiecePopup";

        /// <summary>
        /// クリスタルピースポップアップを「確認しない」フラグを取得する
        /// </summary>
        /// <returns>
        /// <para>「true」→「確認しない」を選択している(クリスタルピースを使用するかを毎回選択しない)</para>
        /// <para>「false」→「確認しない」を選択していない(クリスタルピースを使用するかを毎回選択する)</para>
        /// </returns>
        public static bool IsDisableUseCrystalPiecePopup()
        {
            return PlayerPrefs.GetInt(DISABLE_USE_CRYSTAL_PIECE_POPUP) == 1;
        }

        /// <summary>
        /// クリスタルピースポップアップを「確認しない」フラグを設定する
        /// </summary>
        /// <param name="isDisable">
        /// <para>「true」→「確認しない」を選択している(クリスタルピースを使用するかを毎回選択しない)</para>
        /// <para>「false」→「確認しない」を選択していない(クリスタルピースを使用するかを毎回選択する)</para>
        /// </param>
        public static void SetDisableUseCrystalPiecePopupFlg(bool isDisable)
        {
            PlayerPrefs.SetInt(DISABLE_USE_CRYSTAL_PIECE_POPUP, isDisable ? 1 : 0);
        }

        #endregion

        /// <summary>
        /// TutorialのTypeすべてのフラグを設定する
        /// </summary>
        public static void SetAllFinishTutorial(bool isFinish)
        {
            // Lists all four TutorialType members by hand. A member added to the enum must also be
            // added here, or SetAllFinishTutorial will not write its flag.
            TutorialType[] tutorialTypes = {
                                            PlayerPrefsManager.TutorialType.Title,
                                            PlayerPrefsManager.TutorialType.PlayStage,
                                            PlayerPrefsManager.TutorialType.Cleared,
                                            PlayerPrefsManager.TutorialType.Finish
                                        };

            // 各チュートリアルフラグ設定
            foreach (PlayerPrefsManager.TutorialType tutorial in tutorialTypes)
            {
                // Each call writes its own key, built from the member name.
                PlayerPrefsManager.SetFinishTutorial(tutorial, isFinish);
            }
        }
    }
}
