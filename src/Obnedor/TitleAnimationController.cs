using UnityEngine;

namespace Obnedor
{
    /// <summary>
    /// タイトル画面のアニメーション管理
    /// </summary>
    public class TitleAnimationController : MonoBehaviour
    {
        [SerializeField]
        private UILabel marqueeLabel;
        [SerializeField]
        private TitleLogo titleLogo;
        [SerializeField]
        private TitleStartDirecting startDirecting;
        [SerializeField]
        private GameObject companyLogo;
        [SerializeField]
        private GameObject copyrightLogo;

        private UITexture background;
            
        private void Start()
        {
            CompanyLogoControll();
            StartDirectingControll();
        }

        public void OffAnimationSkip()
        {
            // Disables the collider on the directing object's GameObject.
            startDirecting.collider.enabled = false;
        }
        
        /// <summary>
        /// 企業ロゴ関連の制御
        /// </summary>
        private void CompanyLogoControll()
        {
            var dataManager = UserDataUtil.GetDataManager();
            
            // A missing MainNews and an empty InfoText are handled the same way: no marquee and no
            // logo tweens.
            if (dataManager.MainNews == null || string.IsNullOrEmpty(dataManager.MainNews.InfoText))
            {
                marqueeLabel.gameObject.SetActive(false);
                StopCompanyLogoAnimation();
            }
            else
            {
                marqueeLabel.text = dataManager.MainNews.InfoText;
            }
        }
        
        /// <summary>
        /// 起動演出関連の制御
        /// </summary>
        private void StartDirectingControll()
        {
            if (SceneBase.PrevSceneName != "Logo")
            {
                DontPlayStartDirectingAnimation();
            }
        }

        /// <summary>
        /// 起動演出を飛ばしてタイトルロゴのアニメーションをスキップする
        /// </summary>
        private void OnClick()
        {
            // IsEnabledClick is set only once TitleStartDirecting.HideBackgrond has run, so clicks
            // before that are ignored.
            if (startDirecting.IsEnabledClick)
            {
                DontPlayStartDirectingAnimation();
            }
        }

        public void DontPlayStartDirectingAnimation()
        {
            startDirecting.gameObject.SetActive(false);
            titleLogo.DontPlayAnimation();

            TitleSceneManager titleManager = ObnedorTools.FindObject<TitleSceneManager>();
            titleManager.FinishDirection();
        }

        private void StopCompanyLogoAnimation()
        {
            // The four tween components are destroyed rather than disabled, so both logos stay
            // where they are at Start.
            UITweener[] tweeners = {
                companyLogo.GetComponent<TweenPosition>(), companyLogo.GetComponent<TweenAlpha>(),
                copyrightLogo.GetComponent<TweenPosition>(), copyrightLogo.GetComponent<TweenAlpha>()
            };
            foreach (UITweener tweener in tweeners)
            {
                GameObject.Destroy(tweener);
            }
        }
    }
}
