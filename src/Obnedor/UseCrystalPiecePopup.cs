/*
 * Confirms spending crystal pieces on a hint, undo or retry. Setting ButtonType computes the piece
 * cost and redraws the body and piece count, so callers set it after creating the popup. On a
 * left-button close the balance is checked again. Enough pieces run the matching scene action; too
 * few open a shortage popup that can reopen this one with the same type.
 */
using UnityEngine;

namespace Obnedor
{
	public class UseCrystalPiecePopup : SimpleTwoButtonPopup {

		[SerializeField]
		private CrystalPieceView crystalPieceView;
		[SerializeField]
		private UIToggle checkBoxToggle;

		private ShanghaiSceneManager shanghaiScene = null;

		/// <summary>
		/// Stays None until ButtonType is set; None matches no case in the close callback, so no
		/// action runs.
		/// </summary>
		private MainGameMenu.ButtonType buttonType = MainGameMenu.ButtonType.None;
		private int needCrystalPieceCount = 0;

		private bool isPushButton = false;  // 連打防止用

		public MainGameMenu.ButtonType ButtonType {
			get{
				return buttonType;
			}
			set{
				buttonType = value;
				needCrystalPieceCount = MainGameMenu.GetNeedCrystalPieceCount ( value );
				UpdateView();
			}
		}

		protected override void Start() {
			base.Start();

			shanghaiScene = ObnedorTools.FindObject<ShanghaiSceneManager>();
			OnOpenFinish = () => {
				shanghaiScene.EnableTouchBlocker(false);
			};
			// Start assigns both close callbacks outright, replacing any that the creator set.
			OnLeftButtonCloseFinish = () => {
				if (!CanPayment()) {
					OpenShortageCrystalPiecePopup();
					return;
				}
				switch (ButtonType) {
				case MainGameMenu.ButtonType.Hint:
					shanghaiScene.UseCrystalPieceHint();
					break;
				case MainGameMenu.ButtonType.Undo:
					shanghaiScene.UseCrystalPieceUndo();
					break;
				case MainGameMenu.ButtonType.Retry:
					shanghaiScene.UseCrystalPieceRetry();
					break;
				default: break;
				}
			};
			OnCloseFinish = () => {
				if (shanghaiScene.IsDeadlocked) {
					PopupUtil.CreatePopup<DeadlockPopup>();
				}
			};
		}

		//---------- 更新処理 ----------

		void UpdateView() {
			UpdateBodyText();
			UpdateCrystalPieceView();
		}

		void UpdateBodyText() {
			if(ButtonType == MainGameMenu.ButtonType.Retry) {
				// Retry adds a second localized line under the cost sentence; in both forms,
				// argument 0 is the piece count and argument 1 the button type name.
				Body = string.Format("{0}\n{1}", 
				                     string.Format(Localization.Get("popup_use_crystal_piece_body0"), needCrystalPieceCount, ButtonType.ToString()),
				                     Localization.Get("popup_retry_body_use_crystal_piece"));
			}else{
				Body = string.Format(Localization.Get("popup_use_crystal_piece_body0"), needCrystalPieceCount, ButtonType.ToString());
			}
		}

		void UpdateCrystalPieceView() {
			ShanghaiStatus shanghaiStatus = UserDataUtil.GetShanghaiStatus();

			crystalPieceView.CrystalPieceCount = shanghaiStatus.CrystalPieceCnt;
		}

		//---------- ボタンプッシュ処理 ----------

		//Body部分はクリック不可能ポップアップの為 Left Button は 支払い
		public override void OnClickLeftButton() {
			if (isPushButton) {
				return;
			}

			// The flag is not cleared here, so only the first press reaches the base close.
			isPushButton = true;

			base.OnClickLeftButton();
		}

		private void OnClickUnlockButton() {
			//アンリミテッドアイテム追加を開く
			OnCloseFinish = delegate {
				PopupUtil.CreatePopup<UnlimitedItemPopup>();
			};
			OnClose ();
		}

		//---------- データ関係User ----------

		private bool CanPayment() {
			ShanghaiStatus shanghaiStatus = UserDataUtil.GetShanghaiStatus();
			int needCrystalPieceConut = MainGameMenu.GetNeedCrystalPieceCount ( ButtonType );

			// Example: a cost of 3 with 2 pieces fails and opens the shortage popup.
			return shanghaiStatus.CrystalPieceCnt >= needCrystalPieceConut;
		}

		//---------- ポップアップ ----------

		private void OpenShortageCrystalPiecePopup() {
			ShortageCrystalPiecePopup shortageCrystalPiecePopup = PopupUtil.CreatePopup<ShortageCrystalPiecePopup>();
			// When the shortage popup's follow-up popup closes, a fresh confirmation opens with
			// the same button type.
			shortageCrystalPiecePopup.OnNextPopupCloseFinish = delegate {
				OpenUseCrystalPiecePopup();
			};
			if (shanghaiScene.IsDeadlocked) {
				shortageCrystalPiecePopup.OnCloseFinish = () => {
					PopupUtil.CreatePopup<DeadlockPopup>();
				};
			}
		}

		private void OpenUseCrystalPiecePopup() {
			UseCrystalPiecePopup useCrystalPiecePopup = PopupUtil.CreatePopup<UseCrystalPiecePopup>();
			useCrystalPiecePopup.ButtonType = ButtonType;
		}

		//---------- チェックボックス関係 ----------

		public void OnChangeCheckBox() {
			PlayerPrefsManager.SetDisableUseCrystalPiecePopupFlg(checkBoxToggle.value);
		}
	}
}
