/*
 * Displays the level for a point total, as a name sprite under a Japanese system language and as a
 * "LEVEL N" label otherwise, along with sub-grade markers and the experience bounds of the current
 * level. Setting LevelPoint asks ShLib for the grade as JSON and copies the current name into the
 * prev widgets so a transition can run from the old level to the new one. It then updates the
 * markers and bounds and flags the maximum level. PlayLevelNameAnimation, FinishLevelAnim and
 * SkipAnim drive that old-to-new transition through the NGUI tweeners on both name sprites.
 */
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

namespace Obnedor
{
    public class LevelView : MonoBehaviour
    {
        /// <summary>
        /// Holds the fields parsed from the JSON returned by ShLib.getGrade.
        /// </summary>
        public class GradeData
        {
            public string grade;
            public int subGrade;
            public string imgName;
        }

        [SerializeField]
        private UILabel levelLabel;
        [SerializeField]
        private UILabel prevLevelLabel;
        [SerializeField]
        private UISprite levelNameSprite;
        [SerializeField]
        private UISprite prevLevelNameSprite;
        [SerializeField]
        private GameObject[] subGradeObjects;
        public bool IsMaxLevel { get; private set; }
        public bool IsActiveLeftSphere { get; private set; }
        public bool IsActiveRightSphere { get; private set; }
        public int PrevLevelNeedExp { get; private set; }
        public int NextLevelNeedExp { get; private set; }
        private int levelPoint;
        public int LevelPoint
        {
            get { return levelPoint; }
            set
            {
                levelPoint = value;
                UpdateView();
            }
        }

        private void UpdateView()
        {
            string json = ShLib.getGrade(LevelPoint);
            GradeData data = ConvertGradeData(json);
            if (ObnedorTools.isSystemLanguageJapanese())
            {
                // The old name is copied before the new grade overwrites it, so the prev widgets
                // hold the previous level for the transition.
                prevLevelNameSprite.spriteName = levelNameSprite.spriteName;
                prevLevelNameSprite.MakePixelPerfect();
            }
            else
            {
                prevLevelLabel.text = levelLabel.text;
            }

            // When imgName is empty, the current name widgets keep their old contents.
            if (!string.IsNullOrEmpty(data.imgName))
            {
                if (ObnedorTools.isSystemLanguageJapanese())
                {
                    levelNameSprite.gameObject.SetActive(true);
                    levelNameSprite.spriteName = data.imgName;
                    levelNameSprite.MakePixelPerfect();
                }
                else
                {
                    levelLabel.gameObject.SetActive(true);
                    levelLabel.text = string.Format("LEVEL {0}", GetCurrentLevelIndex());
                }
            }
            UpdateSubGradeView(data.subGrade);
            SetBorderNeedExp();
            // The maximum is reached when the lower bound is at least the last GRADE_POINT entry.
            if (PrevLevelNeedExp >= ShLib.GRADE_POINT[ShLib.GRADE_POINT.Length - 1])
            {
                IsMaxLevel = true;
            }
        }

        private LevelView.GradeData ConvertGradeData(string json)
        {
            // The Grade, SubGrade and imgName keys have to be present, because the dictionary
            // indexer throws KeyNotFoundException for a missing key.
            Dictionary<string, object> hashtable = Json.Deserialize(json) as Dictionary<string, object>;
            return new GradeData
            {
                grade = hashtable["Grade"] as string,
                subGrade = ObnedorTools.ToInt(hashtable["SubGrade"]),
                imgName = hashtable["imgName"] as string,
            };
        }

        private void UpdateSubGradeView(long subGrade)
        {
            for (int i = 0; i < subGradeObjects.Length; i++)
            {
                // Marker i is shown when subGrade exceeds i, so subGrade 2 shows markers 0 and 1.
                // Tweeners are enabled on every marker, shown or hidden.
                bool isActive = (subGrade > i);
                subGradeObjects[i].SetActive(isActive);
                UITweener[] tweenArray = subGradeObjects[i].GetComponents<UITweener>();
                foreach (UITweener tween in tweenArray)
                {
                    tween.enabled = true;
                }
            }
        }

        private void SetBorderNeedExp()
        {
            // Point indexes are grouped into levels: index 0 alone, then 1 and 2, then blocks of
            // three starting at multiples of 3. Index 7 gives prev 6 and next 9, and the bounds
            // are the GRADE_POINT entries at those indexes.
            int currentIndex = ShLib.getCurrentPointIndex(LevelPoint);
            int prev = (currentIndex / 3) * 3;
            int next = prev + 3;
            switch (currentIndex) 
            {
                case 0:
                    prev = 0;
                    next = 1;
                    break;
                case 1:
                case 2:
                    prev = 1;
                    next = 3;
                    break;
                default:
                    // Only at the last index or beyond is next set back to prev, making both
                    // bounds equal.
                    if (currentIndex >= ShLib.GRADE_POINT.Length - 1)
                    {
                        next = prev;
                    }
                    break;
            }
            PrevLevelNeedExp = ShLib.GRADE_POINT[prev];
            NextLevelNeedExp = ShLib.GRADE_POINT[next];
        }

        private int GetCurrentLevelIndex()
        {
            int currentLevelIndex = 0;
            int currentIndex = ShLib.getCurrentPointIndex(LevelPoint);
            switch (currentIndex)
            {
                case 0:
                    currentLevelIndex = 1;
                    break;
                case 1:
                case 2:
                    currentLevelIndex = 2;
                    break;
                default:
                    // Uses the same grouping as SetBorderNeedExp: indexes 3 to 5 are level 3 and 6
                    // to 8 are level 4, so index 7 gives 7 / 3 + 2 = 4.
                    currentLevelIndex = currentIndex / 3 + 2;
                    break;
            }
            return currentLevelIndex;
        }

        public void PlayLevelNameAnimation()
        {
            // Shows the prev sprite and enables the tweeners on both name sprites, then rewinds
            // them and the sub-grade tweeners to their start so the transition plays from the
            // beginning.
            prevLevelNameSprite.gameObject.SetActive(true);
            UITweener[] levelGroup = levelNameSprite.GetComponents<UITweener>();
            foreach (UITweener tween in levelGroup)
            {
                tween.enabled = true;
            }
            UITweener[] prevLevelGroup = prevLevelNameSprite.GetComponents<UITweener>();
            foreach (UITweener tween in prevLevelGroup)
            {
                tween.enabled = true;
            }
            ResetTweener();
        }

        public void FinishLevelAnim()
        {
            prevLevelNameSprite.spriteName = levelNameSprite.spriteName;
            prevLevelNameSprite.MakePixelPerfect();
            // Raises prev's depth by 2 on every call, so repeated transitions keep increasing it.
            prevLevelNameSprite.depth += 2;
        }

        private void ResetTweener()
        {
            UITweener[] levelGroup = levelNameSprite.GetComponents<UITweener>();
            UITweener[] prevLevelGroup = prevLevelNameSprite.GetComponents<UITweener>();
            foreach (UITweener tween in levelGroup)
            {
                tween.ResetToBeginning();
            }

            foreach (UITweener tween in prevLevelGroup)
            {
                tween.ResetToBeginning();
            }

            for (int i = 0; i < subGradeObjects.Length; i++)
            {
                UITweener[] tweenArray = subGradeObjects[i].GetComponents<UITweener>();
                foreach (UITweener tween in tweenArray)
                {
                    tween.ResetToBeginning();
                }
            }
        }

        public void SkipAnim()
        {
            // Ends the transition at once: both sprites lose their alpha and scale tweens and
            // return to unit scale, with the new name opaque and the old one hidden.
            _SkipAnim(levelNameSprite);
            levelNameSprite.alpha = 1.0f;

            _SkipAnim(prevLevelNameSprite);
            prevLevelNameSprite.alpha = 0.0f;
        }

        private void _SkipAnim(UIWidget target)
        {
            TweenAlpha tweenAlpha = target.GetComponent<TweenAlpha>();
            TweenScale tweenScale = target.GetComponent<TweenScale>();
            // With these tweeners destroyed, a later PlayLevelNameAnimation finds none on these
            // sprites to enable.
            Destroy(tweenAlpha);
            Destroy(tweenScale);
            target.transform.localScale = Vector3.one;
        }

    }
}
