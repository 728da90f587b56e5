/*
 * Popup offering unlimited retries for one crystal. Start wires its callbacks and draws either the
 * normal or the crystal-shortage layout. The left button, guarded against repeat presses, sends an
 * unlimited_payment action. On a parsed reply it stores the new status, runs the scene's
 * infinite-retry handler and closes through the left button. The shop opened from the buy button
 * redraws the layout when it closes.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Obnedor
{
	//アンリミッテッドアイテム追加ポップアップ
	public class UnlimitedItemPopup : SimpleTwoButtonPopup {

		[SerializeField]
		GameObject normalStatusView;
		[SerializeField]
		GameObject shortageCrystalStatusView;
		[SerializeField]
		CrystalView crystalView;
    		
		/// <summary>
		/// Set only when a request is sent; nothing in this class clears it.
		/// </summary>
		private bool isPushButton = false;  // 連打防止用

		protected override void Start() {
			base.Start();

			ShanghaiSceneManager scene = ObnedorTools.FindObject<ShanghaiSceneManager>();
			// Turns the scene's touch blocker off once the popup has opened; it is assigned
			// unconditionally, unlike the two close callbacks.
			OnOpenFinish = () => {
				scene.EnableTouchBlocker(false);
			};
			// Unless the caller set its own, closing through the left button reopens the deadlock
			// popup with the infinite-operations animation and refreshes the scene's button label.
			if (OnLeftButtonCloseFinish == null) OnLeftButtonCloseFinish = () => {
				if (scene.IsDeadlocked) {
					DeadlockPopup deadlockPopup = PopupUtil.CreatePopup<DeadlockPopup>();
					deadlockPopup.PlayInfiniteOperationsAnimation();
				}
				scene.UpdateButtonLabel();
			};
			// Any other close still reopens the deadlock popup if the board has no moves left, so
			// the player is never left on a stuck board (unless the caller set its own).
			if (OnCloseFinish == null) OnCloseFinish = () => {
				if (scene.IsDeadlocked) {
					PopupUtil.CreatePopup<DeadlockPopup>();
				}
			};
			UpdateView();
		}

		void UpdateView() {
			ShanghaiStatus shanghaiStatus = UserDataUtil.GetShanghaiStatus();

			ChangeView();
			crystalView.CrystalCount = shanghaiStatus.CrystalCnt;
		}

		//---------- 表示切り替え ----------

		private void ChangeView() {
			// Checks against a price of one crystal; the result picks the layout and the crystal
			// view's x position (-120 or 0).
			bool isSufficient = UserDataUtil.IsSufficientCrystal(1);

			normalStatusView.SetActive(isSufficient);
			shortageCrystalStatusView.SetActive(!isSufficient);

			//位置の再調整
			crystalView.transform.localPosition = new Vector3(isSufficient ? -120 : 0, 100, 0);

			//再表示
			crystalView.gameObject.SetActive(false);
			crystalView.gameObject.SetActive(true);
		}

		//---------- ボタンプッシュ処理 ----------

		public override void OnClickLeftButton() {
			if (isPushButton) {
				return;
			}

			//通信無しの場合
			if (!Renvotor.DebugTool.IS_COMMUNICATION) {
				ShanghaiSceneManager scene = ObnedorTools.FindObject<ShanghaiSceneManager>();
				scene.SendMessage("OnInfiniteStageRetryCount");

				base.OnClickLeftButton();
				return;
			}

			isPushButton = true;

			SendUnlimitedPayment();
		}

		//---------- ボタンプッシュ処理 ----------

		private void OnClickBuyButton() {
			//ショップを開く
			OpenShopPopup();
		}

		//---------- 通信処理 ----------

		//アンリミテッドアイテム購入リクエスト
		private void SendUnlimitedPayment() {
			//通信の待ち時間が長いときリトライを行う
			Indicator.Show(() => {
				// Re-runs this whole method, building a new action list and showing the indicator
				// again.
				SendUnlimitedPayment();
			}, null, 120f);

			// アンリミテッドアイテム使用アクションの項目追加
			ShanghaiStatus status = UserDataUtil.GetShanghaiStatus();
			// クリスタルを１消費するとき
			CommonManager cm = CommonManager.GetInstance();

			// The area sent is the constellation index plus one: index 0 goes out as area 1.
			int constellationIndex = StageDataUtil.GetConstellationIndex(status.CurrentArea) + 1;
			List<Dictionary<string,object>> actions = new List<Dictionary<string, object>> {
				new Dictionary<string, object> {
					{ "type", "unlimited_payment" },
					{ "area", constellationIndex },
					{ "stage", cm.SelectStageData.StageNum },
				},
			};

			CommunicationUtil.MainStatus((result) => {
				try {
					// An ArgumentException from parsing the reply is treated as a failed request.
					MainStatus mainStatus = new MainStatus(result);
					status.SetMainStatus(mainStatus);	
					// リトライの処理を呼ぶ
					ShanghaiSceneManager scene = ObnedorTools.FindObject<ShanghaiSceneManager>();
					scene.OnInfiniteStageRetryCount();	// ボタンはCommonManagerで持ってないから
					base.OnClickLeftButton();
				}catch(System.ArgumentException){
					// No error type together with response code 4119 shows an error without retry;
					// any other failure offers a retry that resends the request.
					if (result.errorType == MFRequestErrorType.Non &&
					    result.responseCode == "4119") {
						// カテゴリに紐付けられてない
						PopupUtil.CommunicationError(result, false);
					} else {
						PopupUtil.CommunicationError(result, true, () => {
							SendUnlimitedPayment ();
						});
					}
				}
				// Runs after both the success branch and the error branch.
				Indicator.Stop();
			}, actions);
		}

		//---------- 遷移処理 ----------

		private void OpenShopPopup() {
			ShopPopup shopPopup = PopupUtil.CreatePopup<ShopPopup>();
			shopPopup.IsSameClose = true;
			shopPopup.OnCloseFinish = delegate {
				UpdateView();
			};
		}
	}

}
