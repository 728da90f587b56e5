/*
 * Animates the experience gain on a clear-result screen. Setting GetLevelPoint to the amount just
 * earned rewinds the level view to the total before the gain and places the slider there.
 * PlayAnimation fades in the level view and the slider. FinishAnimation then starts a coroutine
 * that counts the value up once per frame until the current total is reached, the level cap is hit
 * or a level boundary is crossed. Skip jumps straight to the final total. FinishCountUpEvent is
 * invoked without a null check, so it has to be set first.
 */
namespace Obnedor
{
    using System;
    using System.Collections;
    using UnityEngine;

    public class ClearResultLevelDirection : MonoBehaviour
    {

        /*----------------------------------------
          private : constant
          ----------------------------------------*/
        private const float ADD_EXP_GAUGE = 100f;

        /*----------------------------------------
          private : inspector variable
          ----------------------------------------*/

        [SerializeField]
        private UISlider experienceSlider;

        [SerializeField]
        private LevelView levelView;

        /*----------------------------------------
          private : variable
          ----------------------------------------*/
        private int getLevelPoint = 0;
        /// <summary>
        /// Value being counted up; it starts at the total before the gain and is moved to
        /// PrevLevelNeedExp on a level-up.
        /// </summary>
        private int countUpExp = 0;

        /*----------------------------------------
          public : properties
          ----------------------------------------*/
        public int GetLevelPoint
        {
            get { return getLevelPoint; }
            // Assigning reruns Init, which subtracts this gain from the stored total, so the
            // stored status must already include the gain.
            set
            {
                getLevelPoint = value;
                Init();
            }
        }

        public Action FinishCountUpEvent { get; set; }

        /*----------------------------------------
          private : methods
          ----------------------------------------*/

        private void Init()
        {
            ShanghaiStatus status = UserDataUtil.GetShanghaiStatus();
            // Example: a stored total of 1200 and a gain of 300 show 900 before the count-up.
            levelView.LevelPoint = status.LevelPoint - GetLevelPoint;
            experienceSlider.value = CalcExperienceSliderValue(levelView.LevelPoint);
            countUpExp = levelView.LevelPoint;
        }

        /*----------------------------------------
          public : methods
          ----------------------------------------*/

        public void PlayAnimation()
        {
            TweenAlpha levelViewTween = transform.FindChild("LevelView").GetComponent<TweenAlpha>();
            TweenAlpha expSliderTween = transform.FindChild("ExperienceSlider").GetComponent<TweenAlpha>();
            levelViewTween.enabled = true;
            expSliderTween.enabled = true;
        }

        public void FinishAnimation()
        {
            StartCoroutine("MoveExpBar");
        }

        private IEnumerator MoveExpBar()
        {
            while (true)
            {
                // Adds 100 per second, but never less than 1 per frame: at 60 fps, 100 × 0.0167
                // truncates to 1.
                countUpExp += Mathf.Max(1, (int)(ADD_EXP_GAUGE * Time.deltaTime));

                // Crossing the next threshold below max level ends this coroutine after LevelUp;
                // nothing here restarts it.
                if (countUpExp >= levelView.NextLevelNeedExp && !levelView.IsMaxLevel)
                {
                    LevelUp();
                    yield break;
                }
                if (levelView.IsMaxLevel)
                {
                    FinishCountUpEvent();
                    yield break;
                }
                // Once the real total is passed, the slider is set from that total so the
                // overshoot of the last step is not shown.
                if (countUpExp >= CalcAddTotalExp())
                {
                    experienceSlider.value = CalcExperienceSliderValue(CalcAddTotalExp());
                    FinishCountUpEvent();
                    yield break;
                }
                experienceSlider.value = CalcExperienceSliderValue(countUpExp);
                levelView.LevelPoint = countUpExp;
                // A zero-second wait resumes on a later frame, so the loop advances once per
                // frame.
                yield return new WaitForSeconds(0f);
            }
        }

        private void LevelUp()
        {
            experienceSlider.value = 1f;
            // The level view is set to the threshold first; countUpExp then takes PrevLevelNeedExp
            // as the view reports it after that change.
            levelView.LevelPoint = levelView.NextLevelNeedExp;
            countUpExp = levelView.PrevLevelNeedExp;
            levelView.PlayLevelNameAnimation();
        }

        private int CalcAddTotalExp()
        {
            ShanghaiStatus status = UserDataUtil.GetShanghaiStatus();
            return status.LevelPoint;
        }

        /// <summary>
        /// Fraction of the current level band: with Prev 100, Next 300 and 250 experience, (250 −
        /// 100) / (300 − 100) = 0.75. At max level it is always 1.
        /// </summary>
        private float CalcExperienceSliderValue(int nowExp)
        {
            if (levelView.IsMaxLevel) { return 1f; }
            float dif = nowExp - levelView.PrevLevelNeedExp;
            float max = levelView.NextLevelNeedExp - levelView.PrevLevelNeedExp;
            return dif / max;
        }

        public void Skip()
        {
            // Both fade tweens are forced fully visible and removed, so PlayAnimation cannot find
            // them afterwards.
            TweenAlpha tween1 = transform.FindChild("LevelView").GetComponent<TweenAlpha>();
            TweenAlpha tween2 = transform.FindChild("ExperienceSlider").GetComponent<TweenAlpha>();
            tween1.value = 1f;
            Destroy(tween1);

            tween2.value = 1f;
            Destroy(tween2);

            // Stopping by name only affects coroutines started by name, which matches
            // FinishAnimation.
            StopCoroutine("MoveExpBar");

            levelView.SkipAnim();
            levelView.LevelPoint = CalcAddTotalExp();
            experienceSlider.value = CalcExperienceSliderValue(levelView.LevelPoint);
            FinishCountUpEvent();
        }
    }
}
