/*
 * Shows the stamina count and either a recovery countdown or a max indicator. Below the cap, Start
 * registers the finish callback with CommonManager before starting its recovery timer. Update
 * copies the remaining-time text every frame. Each time the timer finishes, one stamina is added
 * and this view is refreshed, along with the scene status view in StageSelectVer2. The timer then
 * either stops at the cap, or StaminaTime is reset and the timer restarts.
 */
using UnityEngine;
using System;

namespace Obnedor
{
	public class StaminaView :MonoBehaviour
	{
		[SerializeField] private UILabel staminaCountLabel;
		[SerializeField] private UILabel staminaRecoverRemainingTimeLabel;
		[SerializeField] private GameObject timerView;
		[SerializeField] private GameObject maxView;

		private CommonManager commonManager;

		public Action OnClickPlusButtonEvent { get; set; }

		private void Start()
		{
			commonManager = CommonManager.GetInstance();
			
			if(IsLimitOverStamina())
			{
				ShowMaxView();
			}
			else
			{
				commonManager.OnFinishRecoverStaminaTimer = FinishStaminaRecoverTimerEvent;
				ShowTimerView();
				// The callback is assigned before the timer starts so the first finish is already
				// handled.
				commonManager.SetRecoverStaminaTimer();
			}
		}

		void Update()
		{
			staminaRecoverRemainingTimeLabel.text = commonManager.RecoverStaminaTime;
		}

		private void ShowTimerView()
		{
			timerView.SetActive(true);
			maxView.SetActive(false);
		}

		private void ShowMaxView()
		{
			timerView.SetActive(false);
			maxView.SetActive(true);
		}

		public void UpdateView()
		{
			if (IsLimitOverStamina()) {
				ShowMaxView ();
			} else {
				ShowTimerView ();
			}

			ShanghaiStatus shanghaiStatus = UserDataUtil.GetShanghaiStatus();
			staminaCountLabel.text = shanghaiStatus.StaminaCnt.ToString();
		}

		private void OnClickPlusButton()
		{
			// OnClickPlusButtonEvent must be assigned before the button can be clicked.
			OnClickPlusButtonEvent();
		}

		private void FinishStaminaRecoverTimerEvent(CountDownTimer timer)
		{
			ShanghaiStatus shanghaiStatus = UserDataUtil.GetShanghaiStatus();

			shanghaiStatus.StaminaCnt++;

			if(Application.loadedLevelName == "StageSelectVer2")
			{
				StageSelectVer2SceneManager sceneManager = ObnedorTools.FindObject<StageSelectVer2SceneManager>();
				sceneManager.StatusView.UpdateView();
			}

			UpdateView();

			if(IsLimitOverStamina())
			{
				ShowMaxView();
				timer.TimerStop(false);
			}
			else
			{
				ShowTimerView();
				// The remaining time is reset before the timer restarts so the next countdown
				// starts from a full interval.
				shanghaiStatus.StaminaTime = Consts.RECOVER_STAMINA_SECOND;
				commonManager.SetRecoverStaminaTimer();
			}
		}

		private bool IsLimitOverStamina()
		{
			ShanghaiStatus shanghaiStatus = UserDataUtil.GetShanghaiStatus();
			// The cap is 5. At 4 stamina the timer keeps running, and the next finish reaches 5
			// and stops it.
			return shanghaiStatus.StaminaCnt >= 5;
		}
	}
}
