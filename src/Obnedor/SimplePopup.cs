using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// タイトルと本文と閉じるボタンのポップアップ。 Opens with a short scale animation (then
	/// OnOpenFinish); OnClose plays it back, removes the popup from the popup root and runs
	/// OnCloseFinish. The close button sends OnClose.
	/// </summary>
	public class SimplePopup : MonoBehaviour
	{
		protected const float ANIMATION_TIME = 0.2f;

		[SerializeField] private UILabel titleLabel;
		[SerializeField] private UILabel bodyLabel;

		private bool isClosing = false;

		public string Title
		{
			get { return titleLabel.text; }
			set { titleLabel.text = value; }
		}

		public string Body
		{
			get { return bodyLabel.text; }
			set { bodyLabel.text = value; }
		}

		/// <summary>
		/// 本文の行間
		/// </summary>
		public int SpacingY { get; set; }

		public Action OnOpenFinish { get; set; }

		public Action OnCloseFinish { get; set; }

		/// <summary>
		/// アプリ復帰時の処理
		/// </summary>
		public Action OnRestart { get; set; }

		protected virtual void Start()
		{
			transform.localScale = new Vector3(0.8f, 0.8f, 1f);
			TweenScale.Begin(gameObject, ANIMATION_TIME, Vector3.one);
			StartCoroutine(WaitAndRun(() => {
				if (OnOpenFinish != null) { OnOpenFinish(); }
			}));
		}

		public virtual void OnClose()
		{
			Close(() => {
				if (OnCloseFinish != null) { OnCloseFinish(); }
			});
		}

		/// <summary>
		/// 閉じる演出の後、ポップアップを破棄して finish を呼ぶ
		/// </summary>
		protected void Close(Action finish)
		{
			if (isClosing) { return; }
			isClosing = true;
			TweenScale.Begin(gameObject, ANIMATION_TIME, new Vector3(0.8f, 0.8f, 1f));
			StartCoroutine(WaitAndRun(() => {
				NGUITools.Destroy(gameObject);
				finish();
			}));
		}

		/// <summary>
		/// 状態変更を送る (main_status set): on success the player's status is updated and onSuccess
		/// runs; on a failure the error popup shows and onFailure runs when it closes.
		/// </summary>
		protected void SendStatusChange(Dictionary<string, object> param, Action onSuccess, Action onFailure)
		{
			Indicator.Show();
			CommunicationUtil.MainStatus((MFRequestData result) => {
				Indicator.Stop();
				try {
					UserDataUtil.GetShanghaiStatus().SetMainStatus(new MainStatus(result));
				} catch (ArgumentException) {
					PopupUtil.CommunicationError(result, false, onFailure);
					return;
				}
				onSuccess();
			}, CommunicationUtil.CreateParam(param));
		}

		private IEnumerator WaitAndRun(Action action)
		{
			yield return new WaitForSeconds(ANIMATION_TIME);
			action();
		}

		private void OnApplicationPause(bool pauseStatus)
		{
			if (!pauseStatus && OnRestart != null) { OnRestart(); }
		}
	}
}
