/*
 * Drives a loading progress bar for asset bundles while IsUpdated is true, reading the current
 * file's progress from AssetBundleManager. The caller sets FinishCount and AllFileCount. When the
 * current file completes, the bar jumps to its exact share; otherwise it creeps forward but stops
 * just below the next file's share.
 */
using System;
using UnityEngine;

namespace Obnedor
{
    public class LoadAssetBundleView : MonoBehaviour
    {
        private const float ADD_PROGRESS_BAR_VALUE = 0.0075f;
        public float FinishCount { get; set; }
        public float AllFileCount { get; set; }
        public bool IsUpdated { get; set; }
        [SerializeField]
        private UISlider progressBar;
        [SerializeField]
        private UILabel messageLabel;
        private AssetBundleManager assetBundleManager;

        private void Awake()
        {
            assetBundleManager = AssetBundleManager.Instance;
        }

        private void Update()
        {
            if (!IsUpdated)
            {
                return;
            }

            try
            {
                // Overall progress is the finished files plus the current file's fraction, divided
                // by the total: 2 finished of 5 with the current file at 0.5 gives 0.5.
                float calcValue = (assetBundleManager.Progress + FinishCount) / AllFileCount;
                if (assetBundleManager.Progress == 1.0f)
                {
                    progressBar.value = calcValue;
                }
                else
                {
                    // The cap sits 0.005 below the end of the current file's share, so 2 finished
                    // of 5 gives 0.595. The bar grows by 0.0075 per second until it reaches that
                    // cap.
                    float maxProgress = ((FinishCount + 1) / AllFileCount) - 0.005f;
                    if (progressBar.value >= maxProgress)
                    {
                        progressBar.value = maxProgress;
                    }
                    else
                    {
                        progressBar.value += (ADD_PROGRESS_BAR_VALUE * Time.deltaTime);
                    }
                }

                // Only a value of exactly 1.0 shows the loading text and stops further updates
                // until IsUpdated is set again.
                if (progressBar.value == 1.0f)
                {
                    messageLabel.text = Localization.Get("loading");
                    IsUpdated = false;
                }
            }
            catch (DivideByZeroException)
            {
            }
        }
    }
}
