/*
 * Opens the shop from the map and checks purchases, restores, offer-wall points and the bundle
 * download. Results are compared against the server and the static MobaFramework and TapjoyManager
 * fields. OpenShop seeds the server, sets the points, taps the crystal plus button and waits for
 * six ShopFrame objects: five store products plus one without ShopData, which holds the points
 * trade. Buy finds a frame by product id and sends it the buy message. Static fields such as
 * answerPaid and unfinished are set before the step that reads them.
 */
using System.Linq;
using Obnedor;
using Server;
using UnityEngine;
using Xunit;

namespace Shanghai.Tests
{
	// The shop, purchase restore, the offer wall's points, the asset-bundle download.
	public class ShopTests
	{
		// The map's crystal "+" opens the shop; it lists once the store and shop_list are merged.
		static GameServer OpenShop(System.Action<GameServer> setUp = null, int offerWallPoints = 0)
		{
			GameServer server = Runtime.ToMap(setUp);
			// Points are set before the shop opens so the points frame is built with them.
			TapjoyManager.points = offerWallPoints;
			Player.Host.Send("StageSelectVer2/statusView/crystalView", "OnClickPlusButton", null);
			// WaitFor's result is asserted, so a shop that never lists six frames fails here.
			Assert.True(Runtime.WaitFor(() => Runtime.All<ShopFrame>().Count() == 6));
			Player.Host.Wait(0.5f);
			return server;
		}

		static void Buy(string productId)
		{
			// Frames without ShopData are skipped, and First throws if no frame carries the id.
			ShopFrame frame = Runtime.All<ShopFrame>().First(f => f.ShopData != null && f.ShopData.productID == productId);
			frame.SendMessage("OnClickBuyButton");
			// The three-second wait covers the store answer and the server credit.
			Player.Host.Wait(3f);
		}

		[Fact]
		public void AnUnpaidPurchaseWarnsAndCreditsNothing()
		{
			GameServer server = OpenShop();
			Assert.Contains("¥500", Runtime.All<UILabel>().Select(l => l.text));
			// A second product check lists the products again, once each.
			PaymentManager payment = Runtime.All<PaymentManager>().Single();
			// Running CheckProduct again must leave the state Initialized and the list at five,
			// not ten.
			payment.StartCoroutine(payment.CheckProduct());
			Player.Host.Wait(1f);
			Assert.Equal(PaymentManager.State.Initialized, payment.state);
			Assert.Equal(5, payment.itemList.Count);

			Buy("item002");
			// answerPaid is unset here, so the transaction fails; the popup body starts with the
			// failure text key and nothing is credited.
			Assert.StartsWith("payment_on_payment_transaction_state_failed", Runtime.PopupBody("SimplePopup"));
			Player.Host.Send(Runtime.Popup("SimplePopup"), "OnClose", null);
			Player.Host.Wait(1f);
			Assert.Equal(0, server.Player.Crystal);
			Assert.Null(Player.Host.Find(Runtime.Popup("PurchaseCompletePopup")));
			Assert.NotNull(Player.Host.Find(Runtime.Popup("ShopPopup")));
		}

		[Fact]
		public void APaidPurchaseIsCreditedAndShownBeforeAndAfter()
		{
			GameServer server = OpenShop(s => s.Player.Crystal = 2);
			// With answerPaid set, item002 takes crystals from 2 to 8. The result shows on the
			// server, in the popup body and in the client status.
			MobaFramework.answerPaid = true;

			Buy("item002");
			Assert.True(Runtime.WaitFor(() => Player.Host.Find(Runtime.Popup("PurchaseCompletePopup")) != null));
			Assert.Equal(8, server.Player.Crystal);
			Assert.Equal("2 → 8", Runtime.PopupBody("PurchaseCompletePopup"));
			Assert.Equal(8, UserDataUtil.GetShanghaiStatus().CrystalCnt);
		}

		[Fact]
		public void ARestoreDeliversAnUnfinishedPurchaseBeforeTheShopLists()
		{
			GameServer server = Runtime.ToMap();
			// A queued unfinished purchase is delivered when the shop opens, before the frames
			// list. It leaves 15 crystals and an empty queue.
			MobaFramework.unfinished.Add("item003");
			Player.Host.Send("StageSelectVer2/statusView/crystalView", "OnClickPlusButton", null);
			Assert.True(Runtime.WaitFor(() => Player.Host.Find(Runtime.Popup("SimplePopup")) != null));
			Assert.Equal("payment_on_restored", Runtime.PopupBody("SimplePopup"));
			Assert.Equal(15, server.Player.Crystal);
			Assert.Empty(MobaFramework.unfinished);

			Player.Host.Send(Runtime.Popup("SimplePopup"), "OnClose", null);
			Assert.True(Runtime.WaitFor(() => Runtime.All<ShopFrame>().Count() == 6));
			// Crystals are still 15 after listing, so the restore is not delivered twice.
			Assert.Equal(15, server.Player.Crystal);
		}

		[Fact]
		public void OfferWallPointsTradeForCrystalPieces()
		{
			GameServer server = OpenShop(s => s.Player.PieceCrystal = 5, offerWallPoints: 40);
			ShopFrame pieces = Runtime.All<ShopFrame>().First(f => f.ShopData == null);
			Assert.Equal("40PT", Runtime.Text(Runtime.Popup("ShopPopup") + "/scrollView/grid/ShopFrame(Clone)/possessionCountLabel"));

			pieces.SendMessage("OnClickTradeButton");
			Assert.True(Runtime.WaitFor(() => Player.Host.Find(Runtime.Popup("TradeCrystalPiecePopup")) != null));
			// Trading 40 points adds 40 pieces, taking 5 to 45, and zeroes the points.
			Assert.Equal(45, server.Player.PieceCrystal);
			Assert.Equal(0, TapjoyManager.points);
			Assert.Equal("5 → 45", Runtime.PopupBody("TradeCrystalPiecePopup"));
		}

		[Fact]
		public void TheTitleDownloadsTheBundlesOnceTheFirstBossIsPassed()
		{
			// MaxStage 25 routes the title tap through LoadAssetBundle before the map, and the
			// download is given up to 30 seconds.
			Runtime.ToTitle(s => s.Player.MaxStage = 25);
			Player.Host.Send("Title", "OnClickDisplay", null);
			Assert.True(Runtime.WaitFor(() => Player.Host.Scene == "LoadAssetBundle"));
			Assert.True(Runtime.WaitFor(() => Player.Host.Scene == "StageSelectVer2", 30f));

			// Textures from both bundles load afterwards, and no further load is needed.
			Assert.IsType<Texture2D>(AssetBundleManager.Instance.GetAsset("area_bg_12", "texture_05"));
			Assert.IsType<Texture2D>(AssetBundleManager.Instance.GetAsset("ns_bg_machupichu", "Moutain_Fog"));
			Assert.False(AssetBundleManager.Instance.IsNeedLoad());
		}
	}
}
