/*
 * A shop list entry that shows either a purchasable crystal product or a crystal-piece trade row
 * backed by Tapjoy points. Setting ShopData fills the crystal view, while ShowCrystalPieceView
 * fills the piece view instead. Update keeps the point label and the trade button in step with the
 * manager's point value. A trade spends the server point balance and polls the spend status. On
 * success it sends the new piece count through CommunicationUtil.MainStatus, then refreshes the
 * view and opens a before/after popup. tapjoyManager is fetched lazily by either view method, so
 * one of them must run before Update or the click handlers.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Obnedor
{
	public class ShopFrame : TapjoyInterface
	{
		private const string CRYSTAL_PIECE_TEXTURE_NAME = "shop_crystal_4";

		[SerializeField] private GameObject crystalView;
		[SerializeField] private GameObject crystalPieceView;
		[SerializeField] private UILabel nameLabel;
		[SerializeField] private UILabel crystalCountLabel;
		[SerializeField] private UILabel priceLabel;
		[SerializeField] private UILabel possessionCountLabel;
		[SerializeField] private UISprite crystalIconSprite;
		[SerializeField] private UISprite tradeButton;

		private TapjoyManager tapjoyManager;
		private ShopList.ShopData shopData;

		/// <summary>
		/// 購入可能地晶の持ち合わせている獲得ポイント
		/// </summary>
		private int tapjoypoint;

		public ShopList.ShopData ShopData
		{
			get
			{
				return shopData;
			}

			set
			{
				// The crystal view is rebuilt as soon as the value is assigned, so the assigned
				// data must be non-null.
				shopData = value;
				UpdateView();
			}
		}

		public Action<ShopFrame> BuyButtonEvent { get; set; }

		private void UpdateView()
		{
			if(tapjoyManager == null)
			{
				tapjoyManager = CommonManager.GetInstance().tapjoyManager;
				// Points are requested only on the first fetch here, whereas ShowCrystalPieceView
				// requests them every time.
				tapjoyManager.GetTapPoints(this);
			}
			// The current value is cached so that Update reacts only to later changes.
			tapjoypoint = tapjoyManager.myTapjoyPoint;
			crystalView.SetActive(true);
			nameLabel.text = Localization.Get("crystal");
			crystalCountLabel.text = string.Format(Localization.Get("quantity"), shopData.crystalNum.ToString());
			priceLabel.text = shopData.price;
			crystalIconSprite.spriteName = GetCrystalSpriteName(shopData.productID);
			SetScrollView();
		}

		public void ShowCrystalPieceView()
		{
			if(tapjoyManager == null)
			{
				tapjoyManager = CommonManager.GetInstance().tapjoyManager;
			}
			tapjoyManager.GetTapPoints(this);

			crystalPieceView.SetActive(true);
			nameLabel.text = Localization.Get("shanghai_point");
			crystalCountLabel.text = Localization.Get("shanghai_point");
			GetTapjoyPoint();
			crystalIconSprite.spriteName = CRYSTAL_PIECE_TEXTURE_NAME;

			// A balance of zero or below disables the trade button here; only Update re-enables it
			// once the value changes to a positive number.
			int nowTapjoyPoint = tapjoyManager.GetNowPointFromServer();

			if(nowTapjoyPoint <= 0) {
				tradeButton.color = Color.gray;
				tradeButton.collider.enabled = false;
			}
			GetComponent<UISprite>().color = Color.green;
			SetScrollView();
		}

		public void GetTapjoyPoint()
		{
			possessionCountLabel.text = string.Format("{0}PT", tapjoyManager.myTapjoyPoint);
		}
		
		void Update()
		{
			// Compares the manager's value with the cached one. For example, a move from 0 to 5
			// updates the label and enables the button, while 5 to 0 greys it out and disables the
			// collider.
			if(tapjoyManager.myTapjoyPoint != tapjoypoint)
			{
				GetTapjoyPoint();
				tapjoypoint = tapjoyManager.myTapjoyPoint;
				if(tapjoypoint <= 0) {
					tradeButton.color = Color.gray;
					tradeButton.collider.enabled = false;
				} else {
					tradeButton.color = Color.white;
					tradeButton.collider.enabled = true;
				}
			}
		}

		/// <summary>
		/// Maps product IDs to sprite suffixes: IDs ending item004 or item005 give shop_crystal_3,
		/// item002 or item003 give shop_crystal_2, and any other ID gives shop_crystal_1.
		/// </summary>
		private string GetCrystalSpriteName(string productId)
		{
			string spriteName = "shop_crystal_";
			if (productId == "google.jp.co.obtazo.shanghai.item005" ||
			    productId == "google.jp.co.obtazo.shanghai.item004")
			{
				spriteName += "3";
			}
			else if(productId == "google.jp.co.obtazo.shanghai.item003" ||
			        productId == "google.jp.co.obtazo.shanghai.item002")
			{
				spriteName += "2";
			}
			else
			{
				spriteName += "1";
			}
			return spriteName;
		}

		private void SetScrollView()
		{
			// Links this entry's drag handler to the nearest parent scroll view so that dragging
			// the entry scrolls the list.
			UIDragScrollView dragScrollView = GetComponent<UIDragScrollView>();
			UIScrollView scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
			dragScrollView.scrollView = scrollView;
		}

		private void OnClickBuyButton()
		{
			if(BuyButtonEvent != null)
			{
				BuyButtonEvent(this);
			}
		}

		private void OnClickTradeButton()
		{
			ShanghaiStatus shanghaiStatus = UserDataUtil.GetShanghaiStatus();

			int nowTapjoyPoint = tapjoyManager.GetNowPointFromServer();
			int currentCrystalPieceCnt = shanghaiStatus.ShPoint;

			// With a positive balance, all points are spent and the status is sent only after the
			// spend succeeds; otherwise the current ShPoint value is sent immediately.
			if(nowTapjoyPoint > 0) {
				tapjoyManager.SpendPoint(nowTapjoyPoint);
				StartCoroutine(TapjoySpendCheck(nowTapjoyPoint));
			} else {
				// 外部広告ポイントが0で交換できるようにしたが、サーバ通信は残す
				SendTapjoyStatus(currentCrystalPieceCnt);
			}
		}
		
		/// <summary>
		/// Polls every 0.03 seconds until the spend status leaves NON, with no timeout, then
		/// branches on that status.
		/// </summary>
		private IEnumerator TapjoySpendCheck(int crystalPieceCnt)
		{
			int status = TapjoyManager.NON;
			
			while (true) {
				
				if (tapjoyManager.getSpendStatus() != TapjoyManager.NON) {
					status = tapjoyManager.getSpendStatus();
					break;
				}
				
				yield return new WaitForSeconds(0.03f);
			}
			
			if (status == TapjoyManager.SUCCESS) {
				SendTapjoyStatus(crystalPieceCnt);
			} else {
				SimplePopup popup = PopupUtil.CreatePopup<SimplePopup>();
				popup.Title = Localization.Get("Tapjoy Spend");
				// The failure text is looked up under a key built by appending the status number
				// to 'Fail Spend'.
				popup.Body = Localization.Get("Fail Spend" + status);
				popup.OnCloseFinish = () => {
				};
			}
		}

		private void SendTapjoyStatus(int crystalPieceCnt)
		{
			// The indicator is stopped inside the response callback, after either the success path
			// or the error popup setup.
			Indicator.Show(null, null, 120f);
			
			var SuccDic = new Dictionary<string, object>();
			ShanghaiStatus ss = UserDataUtil.GetShanghaiStatus();
			int beforeCnt = ss.CrystalPieceCnt;
			// For example, with 10 pieces held and 30 passed in, piece_crystal is sent as 40 and
			// the popup shows 10 and 40.
			int afterCnt = ss.CrystalPieceCnt + crystalPieceCnt;
			SuccDic.Add("piece_crystal", afterCnt);
			
			CommunicationUtil.MainStatus(
				result => {				
					try {						
						// An ArgumentException while building MainStatus is treated as a
						// communication failure, and the retry resends the same crystalPieceCnt.
						MainStatus mainStatus = new MainStatus(result);
						
						ss.SetMainStatus(mainStatus);
						ShowCrystalPieceView();
						
						OpenAddCrystalPiecePopup(beforeCnt, afterCnt);
					} catch (ArgumentException) {
						// 通信失敗ポップアップ表示
						PopupUtil.CommunicationError(result, true, () => {
							SendTapjoyStatus(crystalPieceCnt);
						}, string.Empty);
					}					
					Indicator.Stop();
				},
				CommunicationUtil.CreateParam(SuccDic));
		}
		
		private void OnClickGetFreeButton()
		{
			int tapjoyPoint = tapjoyManager.GetNowPointFromServer();
			Debug.Log("-tap- NowPoint = "+tapjoyPoint);
			UpdateNowPoint(tapjoyPoint);
			tapjoyManager.ShowOffers();
		}

		private void OnTrade()
		{
			ShanghaiStatus info = UserDataUtil.GetShanghaiStatus();
			info.CrystalPieceCnt -= -100;
			info.CrystalCnt++;
		}

		private void UpdateCrystalView()
		{
			ShopPopup popup = NGUITools.FindInParents<ShopPopup>(gameObject);
			popup.UpdateCrystalView();
		}

		private void OpenAddCrystalPiecePopup(int before, int after)
		{
			TradeCrystalPiecePopup createPopup = PopupUtil.CreatePopup<TradeCrystalPiecePopup>();
			createPopup.UpdateView(before, after);
		}

		/// <summary>
		/// These TapjoyInterface callbacks do nothing in this class.
		/// </summary>
		public override void UpdateNowPoint(int point)
		{	
		}

		public override void CantGetPoint()
		{
		}
		
		public override void CantConnect()
		{
		}
	}
}
