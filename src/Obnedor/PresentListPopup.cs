/*
 * Fetches the player's presents from the server, saves the list on the device and builds one frame
 * per present under a grid. A frame's confirmation and the receive-all button both go through
 * SendReceive, which marks the frames received only after the server replies with the credited
 * status, then saves the list again. Each request shows the indicator while it runs and, when its
 * reply fails to parse, passes itself to the error popup for another try.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// プレゼント一覧。 Fetches present_list, keeps it on the device and shows one frame a present;
	/// a frame opens the confirmation, whose left button receives that present; the receive-all
	/// button takes every one at once and the history button shows what was received before.
	/// </summary>
	public class PresentListPopup : SimplePopup
	{
		private const string FRAME_PREFAB_PATH = "Prefabs/UI/ViewParts/PresentListFrame";

		[SerializeField] private UIGrid grid;

		private PresentList presentList;
		private readonly List<PresentListFrame> frames = new List<PresentListFrame>();

		protected override void Start()
		{
			base.Start();
			// SimplePopup.Start reads OnOpenFinish only after its open animation, so setting it
			// here still runs the first request once the popup has opened.
			OnOpenFinish = () => { SendPresentList(); };
		}

		private void SendPresentList()
		{
			Indicator.Show();
			CommunicationUtil.PresentList((MFRequestData result) => {
				Indicator.Stop();
				try {
					presentList = new PresentList(result);
				} catch (ArgumentException) {
					PopupUtil.CommunicationError(result, true, SendPresentList);
					return;
				}
				presentList.WriteData();
				// The list has been seen: no more new-present notice.
				UserDataUtil.GetShanghaiStatus().NewList = false;
				CreateFrames();
			});
		}

		private void CreateFrames()
		{
			foreach (PresentList.PresentData present in presentList.PresentDatas) {
				PresentListFrame frame = ObnedorTools.CreateFromResourcePrefabInParent<PresentListFrame>(FRAME_PREFAB_PATH, grid.gameObject);
				frame.Present = present;
				frame.ButtonEvent = OpenConfirmPresentPopup;
				frames.Add(frame);
			}
			grid.Reposition();
		}

		private void OpenConfirmPresentPopup(PresentListFrame frame)
		{
			// A received present has isReceived 1, so its frame opens nothing.
			if (frame.Present.isReceived == 1) { return; }
			ConfirmPresentPopup popup = PopupUtil.CreatePopup<ConfirmPresentPopup>();
			popup.Present = frame.Present;
			popup.OnLeftButtonCloseFinish = () => { SendReceive(new List<PresentListFrame> { frame }); };
		}

		private void OnClickReceiveAllButton()
		{
			// frames keeps every frame built, so received presents are filtered out here; with
			// none left, no request is sent.
			List<PresentListFrame> notReceived = frames.Where(f => f.Present.isReceived == 0).ToList();
			if (notReceived.Count > 0) { SendReceive(notReceived); }
		}

		/// <summary>
		/// One present through present_singlereceive, more through present_allreceive; the reply is
		/// the status with the items credited.
		/// </summary>
		private void SendReceive(List<PresentListFrame> targets)
		{
			Action<MFRequestData> callback = (MFRequestData result) => {
				Indicator.Stop();
				try {
					MainStatus mainStatus = new MainStatus(result);
					UserDataUtil.GetShanghaiStatus().SetMainStatus(mainStatus);
				} catch (ArgumentException) {
					// The retry sends the same targets again, so a failed receive-all retries as a
					// whole.
					PopupUtil.CommunicationError(result, true, () => { SendReceive(targets); });
					return;
				}
				foreach (PresentListFrame frame in targets) {
					// frame.Present is the object held in presentList, so the following WriteData
					// saves these flags.
					frame.Present.isReceived = 1;
					frame.OnReceiveDisplay();
				}
				presentList.WriteData();
			};

			Indicator.Show();
			// Exactly one target uses the single-receive call with its present id, even from
			// receive-all; two or more use the all-receive call, which sends no ids.
			if (targets.Count == 1) {
				var param = new Dictionary<string, object>() { { "present_id", targets[0].Present.presentId } };
				CommunicationUtil.PresentSinglereceive(callback, param);
			} else {
				CommunicationUtil.PresentAllreceive(callback);
			}
		}

		private void OnClickHistoryButton()
		{
			Indicator.Show();
			CommunicationUtil.PresentHistory((MFRequestData result) => {
				Indicator.Stop();
				PresentHistory history;
				try {
					history = new PresentHistory(result);
				} catch (ArgumentException) {
					PopupUtil.CommunicationError(result, true, OnClickHistoryButton);
					return;
				}
				history.WriteData();
				SimplePopup popup = PopupUtil.CreatePopup<SimplePopup>();
				popup.Title = Localization.Get("present_history");
				// Each history entry becomes one line, for example "date message name × 3", where
				// the item id is turned into its item name.
				popup.Body = string.Join("\n", history.PresentHistoryList.Select(h => string.Format("{0} {1} {2} × {3}",
					h.date, h.message, PresentUtil.GetItemName(int.Parse(h.itemId)), h.quantity)).ToArray());
			});
		}
	}
}
