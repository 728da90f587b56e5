/*
 * Debug panel whose buttons call DebugTool, PlayerPrefsManager and AssetBundleManager. The buttons
 * add crystals or pieces, reset the stored purchase stage, reset or unlock stages, set the
 * tutorial flags, clean or load asset bundles, and switch the piece-use flag and the piece
 * confirmation flag. The numeric fields are read with int.Parse, so an empty or non-numeric field
 * throws a FormatException before anything is changed.
 */
using UnityEngine;

namespace Obnedor
{
    /// <summary>
    /// デバック用ツールのポップアップクラス
    /// </summary>
    public class DebugToolPopup : SimplePopup
    {
        /// <summary>
        /// クリスタルを作るためのUIInput
        /// </summary>
        [SerializeField]
        private UIInput addCrystalInput;

        /// <summary>
        /// クリスタルのかけらを作るためのUIInput
        /// </summary>
        [SerializeField]
        private UIInput addCrystalPieceInput;

        /// <summary>
        /// 解放するエリアを指定するUIInput
        /// </summary>
        [SerializeField]
        private UIInput areaInput;

        /// <summary>
        /// 解放するステージ番号を指定するUIInput
        /// </summary>
        [SerializeField]
        private UIInput stageInput;

        /// <summary>
        /// ステージの購入・解放を変更するためのUIToggle
        /// </summary>
        [SerializeField]
        private UIToggle changeFlgToggle;

        /// <summary>
        /// 開始時の処理
        /// </summary>
        void Start()
        {
            // Start copies the current REVERSE_USE_PIECE value into the toggle, and
            // OnClickChangeFlgButton copies the toggle back, so the two stay in step.
            changeFlgToggle.value = Renvotor.DebugTool.REVERSE_USE_PIECE;
        }

        /// <summary>
        /// +CRYSTALボタンを押したときの処理
        /// </summary>
        private void OnClickAddCrystalButton()
        {
            // For example, an input of "100" passes 100 to AddCrystal. A negative number such as
            // "-5" also parses and is passed through unchanged.
            int crystal = int.Parse(addCrystalInput.value);
            Renvotor.DebugTool.AddCrystal(crystal);
        }

        /// <summary>
        /// +PIECEボタンを押したときの処理
        /// </summary>
        private void OnClickAddCrystalPieceButton()
        {
            int crystalPiece = int.Parse(addCrystalPieceInput.value);
            Renvotor.DebugTool.AddCrystalPiece(crystalPiece);
        }

        /// <summary>
        /// Init STAGE RESTOREボタンを押したときの処理
        /// </summary>
        private void OnClickInitStageRestoreButton()
        {
            // The stored purchase stage is set to -1.
            PlayerPrefsManager.SetPurchaseStage(-1);
        }

        /// <summary>
        /// RESET STAGEボタンを押したときの処理
        /// </summary>
        private void OnClickResetStageDataButton()
        {
            Renvotor.DebugTool.ResetStageData();
        }

        /// <summary>
        /// UNLOCKボタンを押したときの処理
        /// </summary>
        private void OnClickUnlockStageButton()
        {
            int area = int.Parse(areaInput.value);
            int stage = int.Parse(stageInput.value);
            // Parsing happens before the try, so only an ArgumentException thrown by UnlockStage
            // is caught. It is logged as a warning, and the popup stays open.
            try
            {
                Renvotor.DebugTool.UnlockStage(area, stage);
            }
            catch (System.ArgumentException e)
            {
                Debug.LogWarning(e);
            }
        }

        /// <summary>
        /// RESET TUTORIAL SEQボタンを押したときの処理
        /// </summary>
        private void OnClickResetTutorialButton()
        {
            // Marks every tutorial as not finished, and the FINISH button sets them all back to
            // finished.
            PlayerPrefsManager.SetAllFinishTutorial(false);
        }

        /// <summary>
        /// FINISH TUTORIALボタンを押したときの処理
        /// </summary>
        private void OnClickFinishTutorialButton()
        {
            PlayerPrefsManager.SetAllFinishTutorial(true);
        }

        /// <summary>
        /// CLEAN CACHEボタンを押したときの処理
        /// </summary>
        private void OnClickCleanCacheButton()
        {
            // Clears the asset-bundle cache, and the popup stays open afterwards.
            AssetBundleManager.Instance.Clean();
        }

        /// <summary>
        /// LOAD RESOURCEボタンを押したときの処理
        /// </summary>
        private void OnClickLoadResourceButton()
        {
            AssetBundleManager assetBundle = AssetBundleManager.Instance;
            // The loading scene is requested only when no bundles exist, with StageSelectVer2
            // queued as its next scene. The popup closes in either case.
            if (!assetBundle.IsExist())
            {
                SceneBase sceneBase = ObnedorTools.FindObject<SceneBase>();
                sceneBase.SceneChange("LoadAssetBundle", true); //ダウンロードシーンへ
                CommonManager manager = CommonManager.GetInstance();
                manager.nextSceneParm.Add(NextSceneParamKey.NextScene, "StageSelectVer2");
            }
            OnClose();
        }

        /// <summary>
        /// CHANGE USE PIECE FLAGボタンを押したときの処理
        /// </summary>
        public void OnClickChangeFlgButton()
        {
            // The flag follows whatever value the toggle holds when this is called.
            Renvotor.DebugTool.REVERSE_USE_PIECE = changeFlgToggle.value;
        }

        /// <summary>
        /// Change Crystal Piece Popup Buttonを押したときの処理
        /// </summary>
        private void OnClickChangePageButton()
        {
            // Clears the flag that hides the crystal piece confirmation popup.
            PlayerPrefsManager.SetDisableUseCrystalPiecePopupFlg(false);
        }
    }
}
