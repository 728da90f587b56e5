/*
 * Controls an in-game operation button that shows a remaining count. Setting Count updates the
 * label and, when the Shanghai scene uses pieces, swaps the label for a crystal-piece counter at
 * zero. PlayAnimation hides the count and shows the infinite view. FinishMoveInfiniteAnimation
 * then sets the count to 4 and shows the effect, and FinishAnimation relays completion to
 * FinishAnimationEvent.
 */
using System;
using UnityEngine;

namespace Obnedor
{
    public class MainGameOperationButton : MonoBehaviour
    {
        public Action FinishAnimationEvent { get; set; }
        [SerializeField]
        private UISprite buttonSprite;
        [SerializeField]
        private UICustomFontLabel countLabel;
        [SerializeField]
        private GameObject infiniteView;
        [SerializeField]
        private GameObject infiniteEffect;
        [SerializeField]
        private GameObject crystalPieceCount;
        private int count;
        public int Count
        {
            get { return count; }
            set
            {
                count = value;
                countLabel.text = value.ToString();
                // Needs a ShanghaiSceneManager in the scene, and looks it up again on every set.
                ShanghaiSceneManager manager = ObnedorTools.FindObject<ShanghaiSceneManager>();
                if (manager.UsePiece)
                {
                    // At zero the number is hidden and the crystal-piece counter is shown; any
                    // other value reverses that.
                    bool isZero = (count == 0);
                    countLabel.gameObject.SetActive(!isZero);
                    crystalPieceCount.SetActive(isZero);
                }
            }
        }

        public void PlayAnimation()
        {
            countLabel.gameObject.SetActive(false);
            infiniteView.SetActive(true);
        }

        public void FinishMoveInfiniteAnimation()
        {
            Count = 4;
            // Needed because the setter changes visibility only when pieces are used, so without
            // this line the label stays hidden after PlayAnimation.
            countLabel.gameObject.SetActive(true);
            infiniteEffect.SetActive(true);
        }

        public void FinishAnimation()
        {
            if (FinishAnimationEvent != null)
            {
                FinishAnimationEvent();
            }
        }

        public void DisableButton()
        {
            // Disables the scale and sound behaviours and greys the button and the count's Sprite
            // child; nothing here turns them back on.
            UIButtonScale2 button = buttonSprite.GetComponent<UIButtonScale2>();
            button.enabled = false;
            buttonSprite.color = Color.gray;

            UIButtonSound2 buttonSound = buttonSprite.GetComponent<UIButtonSound2>();
            buttonSound.enabled = false;

            UISprite sprite = countLabel.transform.FindChild("Sprite").GetComponent<UISprite>();
            sprite.color = Color.gray;
        }
    }
}
