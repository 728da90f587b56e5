/*
 * Shows a row of stamina icons, activating as many as StaminaCount from the start of the array,
 * and forwards the icons' animation-finished callbacks to FinishAnimationEvent. PlayAnimation then
 * animates only the last icon that was activated.
 */
using UnityEngine;
using System;

namespace Obnedor
{
    public class ConsumeStaminaView : MonoBehaviour
    {
        [SerializeField]
        private ConsumeStaminaEffect[] staminaIconArray;
        private int staminaCount;
        public int StaminaCount
        {
            get { return staminaCount; }
            set
            {
                staminaCount = value;
                UpdateView();
            }
        }
        public Action FinishAnimationEvent { get; set; }

        private void UpdateView()
        {
            for (int i = 0; i < staminaIconArray.Length; i++)
            {
                // Counts above the array length stop at the array's end. Icons past the count are
                // not deactivated, so lowering the count leaves earlier icons active.
                if (StaminaCount <= i)
                {
                    break;
                }
                staminaIconArray[i].IsActive = true;
                // The callback reads FinishAnimationEvent when it fires, so a handler assigned
                // after StaminaCount is set is still called.
                staminaIconArray[i].FinishAnimationEvent = () =>
                {
                    if (FinishAnimationEvent != null)
                    {
                        FinishAnimationEvent();
                    }
                };
            }
        }

        public void PlayAnimation()
        {
            // Needs StaminaCount of at least one; a count of 3 plays the icon at index 2.
            staminaIconArray[StaminaCount - 1].PlayAnimation();
        }

        private void OnFinishAnimation()
        {
            if (FinishAnimationEvent != null)
            {
                FinishAnimationEvent();
            }
        }
    }
}
