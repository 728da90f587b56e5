/*
 * Plays the map transition when a stage is cleared. Init needs From, To and Line to be set first.
 * It creates temporary spheres that show the look before the clear: From as a current sphere and
 * To as a deactive or boss sphere, placed at the same positions. Play shows these, waits one
 * second, hides the old From and plays From's rank animation. When that animation ends, the line
 * lights up. At the end of the line animation the real To replaces its old look and plays its
 * arrival effect, and OnFinish fires 0.8 seconds later.
 */
namespace Obnedor
{
    using System;
    using System.Collections;
    using UnityEngine;

    public class ClearStageSphereDirection : MonoBehaviour
    {
        /*=================================================
          private : variable
         =================================================*/
        private StageSphereBase beforeFrom;
        /// <summary>
        /// Created only when To is a CurrentStageSphere or a BossStageSphere, so To must be one of
        /// those kinds.
        /// </summary>
        private StageSphereBase beforeTo;

        /*=================================================
          public : properties
         =================================================*/
        public ClearStageSphere From { get; set; }
        public StageSphereBase To { get; set; }
        /// <summary>
        /// Current->Clear or Clear->Clear の順番
        /// </summary>
        public StageLine Line { get; set; }

        public Action OnFinish { get; set; }

        /*=================================================
         * public : method
         =================================================*/

        public void Init()
        {
            SetFromSphere();
            SetToSphere();
            SetLine();
        }

        public void SetBeforeToSphereAlpha(float alpha)
        {
            UISprite sphereSprite = beforeTo.transform.FindChild("SphereSprite").GetComponent<UISprite>();
            sphereSprite.alpha = alpha;
        }

        public void Play()
        {
            StartCoroutine(ShowCurrentToClear());
        }


        /*=================================================
         * private : method
         =================================================*/

        private void SetFromSphere()
        {
            // From is typed ClearStageSphere, so this test is false only when From is null.
            if (From is ClearStageSphere)
                beforeFrom = StageDataUtil.CreateStageSphere("CurrentStageSphere", gameObject) as CurrentStageSphere;
            beforeFrom.transform.position = From.transform.position;
            beforeFrom.transform.localScale = Vector3.one;
            beforeFrom.StageData = From.StageData;
            From.InitAnim();
            // Cross-fade setup: From goes from alpha 0 to 1 while its old-look copy goes from 1 to
            // 0.
            TweenAlpha tween = From.gameObject.AddComponent<TweenAlpha>();
            tween.from = 0f;
            tween.to = 1f;
            tween = beforeFrom.gameObject.AddComponent<TweenAlpha>();
            tween.from = 1f;
            tween.to = 0f;
            // Chains the steps: the end of From's animation starts the line's light animation.
            From.OnFinishAnim = () =>
            {
                Line.PlayLightAnim();
            };
        }

        private void SetToSphere()
        {
            if (To is CurrentStageSphere)
                beforeTo = StageDataUtil.CreateStageSphere("DeactiveStageSphere", gameObject) as DeactiveStageSphere;
            if (To is BossStageSphere)
                beforeTo = StageDataUtil.CreateStageSphere("BossStageSphere", gameObject) as BossStageSphere;

            beforeTo.transform.position = To.transform.position;
            beforeTo.transform.localScale = Vector3.one;
            beforeTo.StageData = To.StageData;
        }

        private void SetLine()
        {
            Line.InitAnim();
            // The final step swaps the old-look To for the real one, plays its arrival effect and
            // then waits before OnFinish.
            Line.OnFinishAnimation = () =>
            {
                To.gameObject.SetActive(true);
                beforeTo.gameObject.SetActive(false);
                if (To is BossStageSphere)
                    (To as BossStageSphere).PlayArrivalEffect();
                if (To is CurrentStageSphere)
                    (To as CurrentStageSphere).PlayArrivalEffect();
                StartCoroutine(WaitFinishDirection());
            };
        }

        private IEnumerator ShowCurrentToClear()
        {
            // Hides the real To, so only its old look shows until the line animation ends.
            To.gameObject.SetActive(false);
            beforeFrom.gameObject.SetActive(true);
            beforeTo.gameObject.SetActive(true);
            // The old From stays visible for one second before the rank animation starts.
            yield return new WaitForSeconds(1.0f);
            FinishCurrentToClear();
        }

        private void FinishCurrentToClear()
        {
            beforeFrom.gameObject.SetActive(false);
            From.PlayRankAnim();
        }

        private IEnumerator WaitFinishDirection()
        {
            yield return new WaitForSeconds(.8f);
            // OnFinish is optional.
            if (OnFinish != null) { OnFinish(); }
        }
    }
}
