/*
 * Stamina-shortage popup built on RecoverStaminaPopup. After the base Start, it shows the top
 * label for the device language, and from then on writes the stamina recovery time into that
 * language's label every frame.
 */
using UnityEngine;

using Obnedor;

namespace Obnedor
{
    public class ShortageStaminaPopup : RecoverStaminaPopup
    {
        [SerializeField]
        private UILabel timeLabelJp;

        [SerializeField]
        private UILabel timeLabelUs;

        [SerializeField]
        private GameObject topLabelJp;

        [SerializeField]
        private GameObject topLabelUs;

        private CommonManager commonManager;
        private UILabel timeLabel;

        protected override void Start()
        {
            base.Start();

            // Set in Start, which Unity runs before the first Update, the method that reads
            // RecoverStaminaTime from this manager.
            commonManager = CommonManager.GetInstance();

            GameObject topLabel = null;

            if (ObnedorTools.isSystemLanguageJapanese())
            {
                topLabel = topLabelJp;
                timeLabel = timeLabelJp;
            }
            else
            {
                topLabel = topLabelUs;
                timeLabel = timeLabelUs;
            }
            topLabel.SetActive(true);
        }

        /// <summary>
        /// The language is checked again every frame, and only the label for the current language
        /// gets the text.
        /// </summary>
        private void Update()
        {
            if (ObnedorTools.isSystemLanguageJapanese())
            {
                timeLabelJp.text = commonManager.RecoverStaminaTime;
            }
            else
            {
                timeLabelUs.text = commonManager.RecoverStaminaTime;
            }

        }
    }
}
