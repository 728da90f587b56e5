/*
 * Drives the Shanghai board through the host player and checks how retries, the unlimited-retry
 * item and hints are paid for with stamina, crystals or crystal pieces. The checks run against the
 * fake server's player record. Each test seeds that record in setUp, starts a board, and sends UI
 * handler messages. It then waits so popups and server round trips settle before asserting. Popups
 * are found through Runtime.Popup and confirmed with their left button. Server fields changed
 * directly are pushed back to the client with CallGetMainStatus before the next press.
 */
using System.Linq;
using Obnedor;
using Server;
using Xunit;

namespace Shanghai.Tests
{
	// Retry, the unlimited item, crystal-piece payments and trades.
	public class PaymentTests
	{
		/// <summary>
		/// Reads the running scene manager, so it is only usable after Game.Start has loaded a
		/// board.
		/// </summary>
		static ShanghaiSceneManager Scene { get { return Game.Scene; } }

		/// <summary>
		/// Sends a handler to the Shanghai scene object with no argument, then waits half a second
		/// for the popup or server call it starts.
		/// </summary>
		static void Press(string handler)
		{
			Player.Host.Send("Shanghai", handler, null);
			Player.Host.Wait(0.5f);
		}

		// Takes the pairs of the hinted group (a group of four shares its pair id).
		static void TakeGroup()
		{
			// The lowest pair id among takeable tiles marks the hinted group, and pairs are taken
			// until that minimum changes. If the takeable list ever empties, Min throws.
			int id = Scene.sm.getGettbleHaiList().Min(h => h.pairID);
			while (Scene.sm.getGettbleHaiList().Min(h => h.pairID) == id) Game.TakePair();
		}

		/// <summary>
		/// Waits a full second, longer than Press, because confirming may make a server call and
		/// then open the next popup.
		/// </summary>
		static void Left(string popup)
		{
			Player.Host.Send(Runtime.Popup(popup), "OnClickLeftButton", null);
			Player.Host.Wait(1f);
		}

		[Fact]
		public void RetryPaysStaminaThenACrystalAndRestartsTheSameBoard()
		{
			// One crystal is seeded so the later stamina-shortage branch can buy stamina back.
			GameServer server = Game.Start(Game.Rows, status: true, setUp: s => s.Player.Crystal = 1);
			// Faces are captured before any move so the retried board can be compared tile by
			// tile.
			uint[] faces = Scene.sm.haiList.Select(h => h.type.ID).ToArray();
			Game.TakePair();

			Press("OnClickRetryButton");
			Assert.True(Game.Shows("RetryPopup", "normalStatusView"));
			Assert.False(Game.Shows("RetryPopup", "shortageStaminaStatusView"));
			Left("RetryPopup");
			// The paid retry leaves 4 hearts, resets the score and makes the retry counter read 2.
			Assert.Equal(4, server.Player.Heart);
			Assert.Equal(0, Game.Score);
			Assert.Equal(2, Scene.StageRetryCnt);
			Assert.Equal(faces, Scene.sm.haiList.Select(h => h.type.ID).ToArray());
			Assert.All(Scene.sm.haiList, h => Assert.True(h.isAlive));

			// Out of stamina: a crystal buys it back, then the retry pays as before.
			server.Player.Heart = 0;
			// The server field was set directly, so the client status is fetched again; without
			// this the popup would still see the old stamina.
			CommunicationUtil.CallGetMainStatus(null);
			Player.Host.Wait(0.5f);
			Press("OnClickRetryButton");
			Assert.True(Game.Shows("RetryPopup", "shortageStaminaStatusView"));
			Left("RetryPopup");
			// The single crystal is spent, and stamina returns to 4, the same as after the first
			// paid retry.
			Assert.Equal(0, server.Player.Crystal);
			Assert.Equal(4, server.Player.Heart);

			// Out of both: the shop opens.
			server.Player.Heart = 0;
			CommunicationUtil.CallGetMainStatus(null);
			Player.Host.Wait(0.5f);
			Press("OnClickRetryButton");
			Left("RetryPopup");
			// With neither stamina nor crystals, confirming the retry popup opens the shop
			// instead.
			Assert.NotNull(Player.Host.Find(Runtime.Popup("ShopPopup")));
		}

		[Fact]
		public void TheUnlimitedItemCostsACrystalAndTheRetryItWasBoughtForGoesOn()
		{
			GameServer server = Game.Start(Game.Rows, status: true, setUp: s => s.Player.Crystal = 1);
			Game.TakePair();
			Press("OnClickRetryButton");
			// The unlock button on the retry popup leads to the unlimited-item popup, whose left
			// button buys it.
			Player.Host.Send(Runtime.Popup("RetryPopup"), "OnClickUnlockButton", null);
			Player.Host.Wait(0.5f);
			Left("UnlimitedItemPopup");

			Assert.Equal(0, server.Player.Crystal);
			// The server flag at Stages[1][0][1] becomes 1. Retries turn infinite while hints,
			// score and board match a fresh retry.
			Assert.Equal(1, server.Player.Stages[1][0][1]);
			Assert.True(Scene.IsInfiniteStageRetryCount());
			Assert.Equal(4, Scene.HintCount);
			Assert.Equal(0, Game.Score);
			Assert.All(Scene.sm.haiList, h => Assert.True(h.isAlive));
		}

		[Fact]
		public void PastTheFreeHintsAPieceIsPaidAndTheChoiceCanBeKept()
		{
			// usePiece on Pyramid48 lets hints be paid in crystal pieces, and two pieces cover two
			// paid hints.
			GameServer server = Game.Start(Layouts.Pyramid48(), usePiece: true, status: true, setUp: s => s.Player.PieceCrystal = 2);
			// Three free hints are used, each followed by clearing its group so the next hint has
			// a fresh target.
			for (int i = 0; i < 3; i++)
			{
				Press("UpdateHintState");
				TakeGroup();
			}
			Assert.Equal(0, Scene.HintCount);
			// Once the free hints are gone, a hint costs 1 piece and a retry costs 30.
			Assert.Equal(MainGameMenu.GetNeedCrystalPieceCount(MainGameMenu.ButtonType.Hint), 1);
			Assert.Equal(30, MainGameMenu.GetNeedCrystalPieceCount(MainGameMenu.ButtonType.Retry));

			Press("UpdateHintState");
			Assert.NotNull(Player.Host.Find(Runtime.Popup("UseCrystalPiecePopup")));
			// Ticking the checkbox and sending OnChangeCheckBox stores the flag that
			// IsDisableUseCrystalPiecePopup reads back.
			Player.Host.Click(Runtime.Popup("UseCrystalPiecePopup") + "/checkBoxToggle");
			Player.Host.Send(Runtime.Popup("UseCrystalPiecePopup"), "OnChangeCheckBox", null);
			Left("UseCrystalPiecePopup");
			Assert.Equal(1, server.Player.PieceCrystal);
			Assert.Contains(Scene.hdoList, h => h.isHint);
			Assert.True(PlayerPrefsManager.IsDisableUseCrystalPiecePopup());

			// Asked not to ask again: the next one is paid straight away.
			TakeGroup();
			Press("UpdateHintState");
			Assert.Equal(0, server.Player.PieceCrystal);
			Assert.Null(Player.Host.Find(Runtime.Popup("UseCrystalPiecePopup")));
		}

		[Fact]
		public void ShortOfPiecesACrystalIsTradedAndTheHintGoesOn()
		{
			GameServer server = Game.Start(Layouts.Pyramid48(), usePiece: true, status: true, setUp: s => s.Player.Crystal = 1);
			// Setting the flag up front skips the confirm popup, so the fourth hint goes straight
			// to the shortage check.
			PlayerPrefsManager.SetDisableUseCrystalPiecePopupFlg(true);
			for (int i = 0; i < 3; i++)
			{
				Press("UpdateHintState");
				TakeGroup();
			}
			Press("UpdateHintState");
			Left("ShortageCrystalPiecePopup");
			// One crystal trades for 100 pieces.
			Assert.Equal(0, server.Player.Crystal);
			Assert.Equal(100, server.Player.PieceCrystal);

			// Closing the trade-finished popup resumes the hint, which then takes its piece: 100
			// becomes 99.
			Player.Host.Send(Runtime.Popup("FinishTradeCrystalPopup"), "OnClose", null);
			Player.Host.Wait(1f);
			Assert.Equal(99, server.Player.PieceCrystal);
			Assert.Contains(Scene.hdoList, h => h.isHint);
		}

		[Fact]
		public void TheMapTradesACrystalForPiecesAndTheClearResultPiecesForACrystal()
		{
			GameServer server = Runtime.ToMap(s => { s.Player.Crystal = 1; s.Player.PieceCrystal = 20; });
			Player.Host.Send("crystalPieceView", "OnClickPlusButton", null);
			Player.Host.Wait(0.5f);
			Left("TradeCrystalPopup");
			Assert.Equal(0, server.Player.Crystal);
			Assert.Equal(120, server.Player.PieceCrystal);
			Assert.NotNull(Player.Host.Find(Runtime.Popup("FinishTradeCrystalPopup")));
			Assert.Contains("crystalCountLabel [UILabel] \"120\"", Player.Host.Dump("StageSelectVer2/statusView"));

			PopupUtil.CreatePopup<TradePopup>();
			Player.Host.Wait(0.5f);
			Left("TradePopup");
			Assert.Equal(1, server.Player.Crystal);
			Assert.Equal(20, server.Player.PieceCrystal);
		}
	}
}
