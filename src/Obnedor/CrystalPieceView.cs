/*
 * Shows a crystal-piece count in a label, widens the CristalFrame sprite for longer numbers, and
 * relays plus-button clicks. The frame's starting width is captured on the first update, before
 * any stretch, so every later width is computed from that base instead of accumulating.
 */
using UnityEngine;
using System;

namespace Obnedor
{
    public class CrystalPieceView : MonoBehaviour
    {
        [SerializeField]
        private UILabel crystalCountLabel;
        [SerializeField]
        private int stretchWidthCrystalFrame;
        [SerializeField]
        private int stretchFrameDigit = 2;
        private int defaultCrystalFrameWidth;
        public int CrystalPieceCount
        {
            set
            {
                UpdateView(value);
            }
        }
        public Action OnClickPlusButtonEvent { get; set; }

        private bool isFinishInit = false;
        private bool isPushButton = false;

        private void UpdateView(int crystalCount)
        {
            if (!isFinishInit)
            {
                Init();
                isFinishInit = true;
            }

            crystalCountLabel.text = crystalCount.ToString();
            int digit = crystalCount.ToString().Length;

            // Counts with fewer digits than stretchFrameDigit keep whatever width the frame has.
            // With the default of 2, a count of 7 leaves the width alone while 42 stretches it.
            if (digit >= stretchFrameDigit)
            {
                AdjustCristalFrameWidth(digit);
            }
        }

        private void Init()
        {
            UISprite cristalFrame = transform.FindChild("CristalFrame").GetComponent<UISprite>();
            defaultCrystalFrameWidth = cristalFrame.width;
        }

        private void AdjustCristalFrameWidth(int digit)
        {
            UISprite cristalFrame = transform.FindChild("CristalFrame").GetComponent<UISprite>();
            // Captures the base width here when it was still zero at Init.
            if (defaultCrystalFrameWidth == 0)
            {
                defaultCrystalFrameWidth = cristalFrame.width;
            }
            // Width is the base plus the per-digit stretch times the digit count: base 100 with
            // stretch 10 gives 130 for a three-digit count.
            cristalFrame.width = defaultCrystalFrameWidth + (stretchWidthCrystalFrame * digit);
        }

        private void OnClickPlusButton()
        {
            if (OnClickPlusButtonEvent != null)
            {
                OnClickPlusButtonEvent();
            }
        }
    }
}
