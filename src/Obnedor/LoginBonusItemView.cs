/*
 * Shows one bonus item: its icon sprite from LoginBonusManager, a ×N count, and, for mode 1, a
 * particle effect in a random colour. ShowHitLabel reveals the get label.
 */
using UnityEngine;

namespace Obnedor
{
    public class LoginBonusItemView : MonoBehaviour
    {
        [SerializeField]
        private UISprite icon;
        [SerializeField]
        private UILabel countLabel;
        [SerializeField]
        private UILabel getLabel;
        [SerializeField]
        private GameObject effect;

        public void UpdateView(MainLoginBonus.Data loginBonusData)
        {
            UpdateView(loginBonusData.item, loginBonusData.num, loginBonusData.mode);
        }

        public void UpdateView(string itemType, int itemNum, int mode)
        {
            icon.spriteName = LoginBonusManager.GetItemSpriteName(itemType);
            icon.MakePixelPerfect();
            countLabel.text = string.Format("×{0}", itemNum);
            // Other modes leave the effect untouched, so an effect started earlier stays active.
            if (mode == 1)
            {
                PlayEffect();
            }
        }

        public void ShowHitLabel()
        {
            getLabel.gameObject.SetActive(true);
        }


        private void PlayEffect()
        {
            effect.particleSystem.startColor = RandomColor();
            effect.SetActive(true);
        }

        private Color RandomColor()
        {
            Color[] colorArray = { Color.red, Color.cyan, Color.green, Color.yellow };
            // With int arguments, Random.Range excludes the upper bound, so it picks one of the
            // four colours.
            return colorArray[Random.Range(0, colorArray.Length)];
        }
    }
}
