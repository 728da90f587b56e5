/*
 * Status bar for stage select. Start shows the area-name view for the system language and hooks
 * the plus buttons to the shop, stamina and crystal-piece trade popups. UpdateView pulls level,
 * crystals, stamina and pieces from the data manager. It runs after resume once the main status is
 * fetched again, after any shop close, and after the stamina popup closes through its left button.
 */
using UnityEngine;

namespace Obnedor
{
	public class StageSelectStatusView : MonoBehaviour {

		[SerializeField]
		private AreaNameView areaNameViewJp;
		[SerializeField]
		private AreaNameView areaNameViewUs;
		[SerializeField]
		private LevelView levelView;
		[SerializeField]
		private StaminaView staminaView;
		[SerializeField]
		private CrystalView crystalView;
		[SerializeField]
		private CrystalPieceView crystalPieceView;
    
		private void Start() {
			GetAreaNameView().gameObject.SetActive(true);

			crystalView.OnClickPlusButtonEvent = () => {
				OpenShopPopup();
			};
			staminaView.OnClickPlusButtonEvent = () => {
				OpenRecoverStaminaPopup();
			};
			crystalPieceView.OnClickPlusButtonEvent = () => {
				PopupUtil.CreatePopup<TradeCrystalPopup>();
			};
		}

		private void OnApplicationPause(bool pause) {
			if (!pause) {
				CommunicationUtil.CallGetMainStatus(() => {
					UpdateView();
				});
			}
		}

		public void UpdateView() {
			DataManager dataManager = UserDataUtil.GetDataManager();
			ShanghaiStatus shanghaiStatus = dataManager.ShStatus;

			GetAreaNameView().SelectArea = dataManager.CurrentArea;
			levelView.LevelPoint = shanghaiStatus.LevelPoint;
			crystalView.CrystalCount = shanghaiStatus.CrystalCnt;
			staminaView.UpdateView();
			crystalPieceView.CrystalPieceCount = shanghaiStatus.CrystalPieceCnt;
		}

		private void OpenRecoverStaminaPopup() {
			ShanghaiStatus shanghaiStatus = UserDataUtil.GetShanghaiStatus();
			RecoverStaminaPopup recoverStaminaPopup = PopupUtil.CreatePopup<RecoverStaminaPopup>();
			recoverStaminaPopup.ShanghaiStatus = shanghaiStatus;
			recoverStaminaPopup.OnLeftButtonCloseFinish = () => {
				UpdateView();
			};
			// Clearing this stops the other ways of closing the stamina popup from refreshing the
			// view.
			recoverStaminaPopup.OnCloseFinish = null;
		}

		private void OpenShopPopup() {
			ShopPopup shopPopup = PopupUtil.CreatePopup<ShopPopup>();
			shopPopup.OnCloseFinish = UpdateView;
		}

		//---------- 基本 ----------

		private AreaNameView GetAreaNameView() {
			AreaNameView areaNameView = areaNameViewJp;
			// Any system language other than Japanese falls back to the US view.
			if (!ObnedorTools.isSystemLanguageJapanese()) {
				areaNameView = areaNameViewUs;
			}
			return areaNameView;
		}
	}
}
