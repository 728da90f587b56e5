/*
 * Covers the title screen's social features against one local server. It tests receiving presents
 * singly and all at once, with their history read back from storage, issuing a handover code and
 * redeeming it elsewhere, and entering a friend's invite code. A second device is a fresh boot, so
 * the tests keep the first player's GameServer to read that account's state afterwards. Popups are
 * addressed by prefab name, and each action is followed by a fixed wait for its result.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obnedor;
using Server;
using UnityEngine;
using Xunit;

namespace Shanghai.Tests
{
	// Presents, the handover code, invites; two devices are two data folders on one server.
	public class FriendTests
	{
		/// <summary>
		/// Sends a click handler to the title's button bar and waits a second for the popup it
		/// opens.
		/// </summary>
		static void Title(string handler)
		{
			Player.Host.Send("Title/titleButtons", handler, null);
			Player.Host.Wait(1f);
		}

		/// <summary>
		/// Types the text into the named input of a popup, presses that popup's send button, then
		/// waits two seconds for the result.
		/// </summary>
		static void Type(string popup, string input, string text)
		{
			Player.Host.Send(Runtime.Popup(popup) + "/" + input, "OnInput", text);
			Player.Host.Send(Runtime.Popup(popup), "OnClickSendButton", null);
			Player.Host.Wait(2f);
		}

		// A second device: a new data folder, so a new player on the same server; its first boot.
		static void SecondDevice()
		{
			Runtime.Boot("Logo", withServer: true);
			// The first-boot info popup has to be closed before the new device can reach Title.
			// The extra four seconds let Title settle before the next tap.
			Assert.True(Runtime.WaitFor(() => Player.Host.Find(Runtime.Popup("SimplePopup")) != null, 15f));
			Player.Host.Send(Runtime.Popup("SimplePopup"), "OnClose", null);
			Assert.True(Runtime.WaitFor(() => Player.Host.Scene == "Title", 15f));
			Player.Host.Wait(4f);
		}

		[Fact]
		public void APresentIsReceivedAndItsHistoryKeptApartFromTheList()
		{
			GameServer server = Runtime.ToTitle(s =>
			{
				s.Player.GivePresent(PlayerState.PieceItem, 30, "Gift", "For you");
				s.Player.GivePresent(PlayerState.CrystalItem, 2, "Gift", "And this");
				// The first present was registered five days ago and ends in two and a half days,
				// so its label must show three days.
				s.Player.Presents[0].Regist = s.Player.Clock().AddDays(-5);
				s.Player.Presents[0].End = s.Player.Clock().AddDays(2.5);
			});
			Title("OnClickPresentButton");
			Assert.Equal(2, Runtime.All<PresentListFrame>().Count());
			// The days left count from now.
			Assert.Contains("\"残り3日\"", Player.Host.Dump(Runtime.Popup("PresentListPopup")));
			// Opening the list resets the server's new-present counter to zero.
			Assert.Equal(0, server.Player.NewList);

			Runtime.All<PresentListFrame>().First().SendMessage("OnClickConfirmButton");
			Player.Host.Wait(1f);
			Assert.StartsWith("[ 残り3日 ]", Runtime.PopupBody("ConfirmPresentPopup"));
			// The confirm body starts with the days-left tag and ends with the item and its
			// amount.
			Assert.EndsWith("crystal_piece × 30", Runtime.PopupBody("ConfirmPresentPopup"));
			Player.Host.Send(Runtime.Popup("ConfirmPresentPopup"), "OnClickLeftButton", null);
			Player.Host.Wait(1f);
			Assert.Equal(30, server.Player.PieceCrystal);
			Assert.Equal(30, UserDataUtil.GetShanghaiStatus().CrystalPieceCnt);

			// Receiving all takes only what is left.
			Player.Host.Send(Runtime.Popup("PresentListPopup"), "OnClickReceiveAllButton", null);
			Player.Host.Wait(1f);
			Assert.Equal(2, server.Player.Crystal);
			Assert.Equal(30, server.Player.PieceCrystal);
			// Every frame now shows as received, including the one taken on its own earlier.
			Assert.All(Runtime.All<PresentListFrame>(), f => Assert.Equal(1, f.Present.isReceived));

			Player.Host.Send(Runtime.Popup("PresentListPopup"), "OnClickHistoryButton", null);
			Player.Host.Wait(1f);
			// The history shows one line per present. A fresh PresentList read back from storage
			// also finds both presents marked received.
			Assert.Equal(2, Runtime.All<SimplePopup>().Single(p => p.Title == "present_history").Body.Split('\n').Length);
			var kept = new PresentList();
			Assert.True(kept.ReadData());
			Assert.Equal(2, kept.PresentDatas.Count(p => p.isReceived == 1));
		}

		[Fact]
		public void AHandoverCodeMovesTheAccountAndItsProgressToAnotherDevice()
		{
			GameServer server = Runtime.ToTitle(s =>
			{
				s.Player.Crystal = 7;
				s.Player.MaxStage = 2;
				s.Player.Stages[1] = new List<int[]> { new[] { 5000, 0, 0 }, new[] { 4000, 0, 0 } };
			});
			Title("OnClickHandOverButton");
			Player.Host.Send(Runtime.Popup("HandOverPopup"), "OnClickIssueButton", null);
			Player.Host.Wait(1f);
			string code = server.Player.HandoverCode;
			Assert.Equal(code, Runtime.Text(Runtime.Popup("HandOverPopup") + "/handOverCodeLabel"));
			// Issuing a code marks the local status as handing over.
			Assert.True(UserDataUtil.GetShanghaiStatus().IsHandOvering());

			SecondDevice();
			Title("OnClickHandOverButton");
			// A wrong code ends in an error popup whose body ends with that code, and no crystals
			// reach the second device.
			Type("HandOverPopup", "handOverCodeInput", "WRONG000");
			Player.Host.Send(Runtime.Popup("ConfirmHandOverPopup"), "OnClickLeftButton", null);
			Player.Host.Wait(2f);
			Assert.EndsWith("4141", Runtime.PopupBody("SimplePopup"));
			Assert.Equal(0, UserDataUtil.GetShanghaiStatus().CrystalCnt);

			Player.Host.Send(Runtime.Popup("SimplePopup"), "OnClose", null);
			Player.Host.Send(Runtime.Popup("ConfirmHandOverPopup"), "OnClose", null);
			Player.Host.Wait(1f);
			// Both popups are closed so the handover popup is back at its input before the real
			// code is typed.
			Type("HandOverPopup", "handOverCodeInput", code);
			Player.Host.Send(Runtime.Popup("ConfirmHandOverPopup"), "OnClickLeftButton", null);
			// The stage info after the registration fails: one error, no completion until the retry.
			server.MaintenanceMessage = "back soon";
			Player.Host.Wait(3f);
			Assert.Single(Runtime.All<SimplePopup>(), p => p.Title == "maintenance");
			Assert.DoesNotContain("popup_complete_hand_over_title", Player.Host.Dump("CommonManager/popupRoot"));
			server.MaintenanceMessage = null;
			Player.Host.Send(Runtime.Popup("SimplePopup"), "OnClose", null);
			Assert.True(Runtime.WaitFor(() => Player.Host.Dump("CommonManager/popupRoot").Contains("popup_complete_hand_over_title")));
			Assert.Equal(7, UserDataUtil.GetShanghaiStatus().CrystalCnt);
			List<StageDataColumn> stages = UserDataUtil.GetDataManager().StageData.StageList;
			// The two scores arrive as best scores, and the third stage becomes current, matching
			// MaxStage 2.
			Assert.Equal(new[] { 5000, 4000 }, stages.Take(2).Select(s => s.bestScore));
			Assert.True(stages[2].isCurrent);
		}

		[Fact]
		public void AFriendsInviteCodeIsTakenOnceAndBringsBothAPresent()
		{
			GameServer server = Runtime.ToTitle();
			SecondDevice();
			Title("OnClickInviteFriendButton");
			// The second device shows its own invite code.
			Assert.Equal("LOCAL002", Runtime.Text(Runtime.Popup("InviteFriendPopup") + "/inviteCodeLabel"));
			Player.Host.Send(Runtime.Popup("InviteFriendPopup"), "OnClickTwitterButton", null);
			Assert.Contains("OpenURL https://twitter.com/intent/tweet", Runtime.Log.ToString());

			// The second device enters the first player's code. Afterwards the field is hidden,
			// the first player counts one invite and holds one present, and the local status flags
			// a new present.
			Type("InviteFriendPopup", "friendCodeInput", server.Player.InviteCode);
			Assert.True(UserDataUtil.GetShanghaiStatus().InviteFlag);
			Assert.False(Player.Host.Find(Runtime.Popup("InviteFriendPopup") + "/friendCodeInput").activeSelf);
			Assert.Equal(1, server.Player.InvitedCount);
			Assert.Single(server.Player.Presents);
			Assert.True(UserDataUtil.GetShanghaiStatus().NewList);
		}
	}
}
