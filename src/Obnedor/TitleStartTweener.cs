/*
 * Blinks the start object forever by alternating TweenAlpha fades between full alpha and
 * AlphaMinValue, holding at full alpha in between.
 */
using UnityEngine;
using System.Collections;


namespace Obnedor
{
    /// <summary>
    /// タイトル画面の、「タップでスタート」Tween アニメーション
    /// </summary>
    public class TitleStartTweener : MonoBehaviour
    {
        public GameObject mStartButton;
        private bool endTweenFlag;

        public float AlphaOnTime = 0.25f;
        public float AlphaKeepTime = 0.8f;
        public float AlphaOffTime = 0.25f;
        public float AlphaMinValue = 0.2f;

        void Start()
        {
            // Without an assigned target, the blink applies to this object itself.
            if (mStartButton == null)
            {
                mStartButton = gameObject;
            }

            StartCoroutine(DoFlashAnimation());
        }

        void Update()
        {
        }

        /// <summary>
        /// 点滅アニメーションを行う
        /// </summary>
        private IEnumerator DoFlashAnimation()
        {
            while (true)
            {
                TweenAlpha animObj = TweenAlpha.Begin(mStartButton, AlphaOnTime, 1);
                // Each tween reports its end through OnFinishedTween, which sets endTweenFlag. The
                // coroutine polls the flag every frame and resets it, so the next wait doesn't
                // pass at once.
                EventDelegate.Add(animObj.onFinished, LambdaCallback.Create(gameObject, OnFinishedTween).Exec);
                while (!endTweenFlag)
                {
                    yield return 0;
                }
                endTweenFlag = false;

                // With the default values, one cycle takes about 0.25 + 0.8 + 0.25 = 1.3 seconds,
                // plus the frames spent polling.
                yield return new WaitForSeconds(AlphaKeepTime);

                animObj = TweenAlpha.Begin(mStartButton, AlphaOffTime, AlphaMinValue);
                EventDelegate.Add(animObj.onFinished, LambdaCallback.Create(gameObject, OnFinishedTween).Exec);
                while (!endTweenFlag)
                {
                    yield return 0;
                }
                endTweenFlag = false;
            }
        }

        public void OnFinishedTween()
        {
            endTweenFlag = true;
        }
    }
}
