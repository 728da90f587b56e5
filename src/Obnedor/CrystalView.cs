/*
 * Shows a crystal count, widens the CristalFrame sprite by a fixed amount per digit on every
 * update, and forwards plus-button clicks to OnClickPlusButtonEvent.
 */
using UnityEngine;
using System;

namespace Obnedor
{
    public class CrystalView : MonoBehaviour
    {
        [SerializeField]
        private UILabel crystalCountLabel;
        [SerializeField]
        private int stretchWidthCrystalFrame;
        private int defaultCrystalFrameWidth;
        public int CrystalCount
        {
            set
            {
                UpdateView(value);
            }
        }
        public Action OnClickPlusButtonEvent { get; set; }

        private void UpdateView(int crystalCount)
        {
            crystalCountLabel.text = crystalCount.ToString();
            int digit = crystalCount.ToString().Length;
            AdjustCristalFrameWidth(digit);
        }

        private void AdjustCristalFrameWidth(int digit)
        {
            UISprite cristalFrame = transform.FindChild("CristalFrame").GetComponent<UISprite>();
            // The base width is taken on the first update, while the frame is unstretched, and
            // reused afterwards so repeated sets don't grow it. Base 80 with stretch 12 and a
            // count of 1500 gives 80 + 48 = 128.
            if (defaultCrystalFrameWidth == 0)
            {
                defaultCrystalFrameWidth = cristalFrame.width;
            }
            cristalFrame.width = defaultCrystalFrameWidth + (stretchWidthCrystalFrame * digit);
        }

        private void OnClickPlusButton()
        {
            OnClickPlusButtonEvent();
        }
    }
}
