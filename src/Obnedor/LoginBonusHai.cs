/*
 * Represents one login-bonus tile. It passes data to its item view and, when clicked, plays the
 * selection animation and a sprite effect. When the selection animation reports completion, it
 * removes itself from the parent LoginBonusArray.
 */
using UnityEngine;

namespace Obnedor
{
    public class LoginBonusHai : MonoBehaviour
    {
        [SerializeField]
        private GameObject back;
        [SerializeField]
        private LoginBonusItemView itemView;

        public void UpdateView(MainLoginBonus.Data loginBonusData)
        {
            itemView.UpdateView(loginBonusData);
        }

        public void SetEnable(bool isEnabled)
        {
            back.collider.enabled = isEnabled;
        }

        public void FinishSelectHaiAnimation()
        {
            LoginBonusArray haiArray = NGUITools.FindInParents<LoginBonusArray>(gameObject);
            // Removes itself first and then notifies the array. The GameObject is destroyed later,
            // so the notify call still runs.
            haiArray.DeleteHai(this);
            haiArray.FinishSelectHaiAnimation();
        }

        private void OnClick()
        {
            animation.Play("LoginBonusSelectHai");
            PlayEffect();
            LoginBonusArray haiArray = NGUITools.FindInParents<LoginBonusArray>(gameObject);
            // Turns off every tile's collider so no second tile can be picked while this one
            // animates.
            haiArray.SetEnable(false);
        }

        public void PlayEffect()
        {
            // Each call spawns a new effect instance, which destroys itself through its own
            // completion callback.
            GameObject effect = ObnedorTools.CreateFromResourcePrefabInParent("Prefabs/Effect/Effect03", gameObject);
            SpriteAnimationOnComplete complete = effect.GetComponent<SpriteAnimationOnComplete>();
            complete.onComplete = delegate (UISpriteAnimation sa)
            {
                Destroy(complete.gameObject);
            };
        }
    }
}
