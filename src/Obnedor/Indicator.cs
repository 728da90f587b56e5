using System;
using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// 通信中インジケーター。 One overlay under the CommonManager: Show starts it (again) and Stop
	/// ends it, however often either is called. If it is still showing after the time-out, it stops
	/// and a time-out popup opens: onRetry, when given, on its left button, and onTimeOut when it
	/// closes.
	/// </summary>
	public class Indicator : MonoBehaviour
	{
		private const float DEFAULT_TIME_OUT = 60.0f;

		private Action onTimeOut;
		private Action onRetry;
		private float remainingTime;

		private static Indicator GetInstance()
		{
			return CommonManager.GetInstance().GetOptionManager<Indicator>();
		}

		public static void Show(Action onTimeOut = null, Action onRetry = null, float timeOut = 0.0f)
		{
			Indicator indicator = GetInstance();
			indicator.onTimeOut = onTimeOut;
			indicator.onRetry = onRetry;
			indicator.remainingTime = timeOut > 0.0f ? timeOut : DEFAULT_TIME_OUT;
			indicator.enabled = true;
		}

		public static void Stop()
		{
			GetInstance().enabled = false;
		}

		public static bool isShow()
		{
			return GetInstance().enabled;
		}

		private void Awake()
		{
			enabled = false;
		}

		private void Update()
		{
			remainingTime -= Time.deltaTime;
			if (remainingTime > 0.0f) { return; }

			enabled = false;
			string body = CommunicationUtil.GetErrorMessage(MFRequestErrorType.TimeOut);
			SimplePopup popup;
			if (onRetry != null) {
				SimpleTwoButtonPopup twoButtonPopup = PopupUtil.CreatePopup<SimpleTwoButtonPopup>();
				twoButtonPopup.OnLeftButtonCloseFinish = onRetry;
				popup = twoButtonPopup;
			} else {
				popup = PopupUtil.CreatePopup<SimplePopup>();
			}
			popup.Title = Localization.Get("error");
			popup.Body = body;
			popup.OnCloseFinish = onTimeOut;
		}
	}
}
