/*
 * Shows a stamina count label and forwards the end of a ConsumeStaminaEffect animation to
 * FinishAnimationEvent. Setting StaminaCount refreshes the label and rewires the effect's
 * callback. OnFinishAnimation forwards the same way when the finish arrives as a message.
 */
using UnityEngine;
using System;

namespace Obnedor
{
	public class StaminaCountOverView : MonoBehaviour
	{
		[SerializeField] private ConsumeStaminaEffect stamina;
		[SerializeField] private UILabel countLabel;
		
		private int staminaCount;

		public int StaminaCount
		{
			get
			{
				return staminaCount; 
			}
			set
			{
				staminaCount = value;
				UpdateView();
			}
		}
		
		public Action FinishAnimationEvent { get; set; }

		private void UpdateView()
		{
			countLabel.text = string.Format("× {0}", StaminaCount);
			
			// The effect callback is attached only when StaminaCount is set.
			stamina.FinishAnimationEvent = () =>
			{
				if(FinishAnimationEvent != null)
				{
					FinishAnimationEvent();
				}
			};
		}

		public void PlayAnimation()
		{
			stamina.PlayAnimation();
		}

		private void OnFinishAnimation()
		{
			// staminaから通知メッセージを受け取る場合
			
			if (FinishAnimationEvent != null) {
				FinishAnimationEvent ();
			}
		}
	}
}
