/*
 * Manages the login-bonus tiles found among its children: it fills them with bonus data, flips
 * them open one after another, and reports each stage to the enclosing LoginBonusPopup. The tile
 * list is captured once in Awake. DeleteHai removes a chosen tile from it so later loops skip that
 * tile.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Obnedor
{
    public class LoginBonusArray : MonoBehaviour
    {
        private List<LoginBonusHai> array;

        private void Awake()
        {
            LoginBonusHai[] haiArray = GetComponentsInChildren<LoginBonusHai>();
            array = new List<LoginBonusHai>(haiArray);
        }

        public void UpdateView(MainLoginBonus mainLoginBonus)
        {
            // Data entries map to tiles by index, so there must be no more entries than tiles;
            // extra tiles keep their previous view.
            List<MainLoginBonus.Data> dataArray = mainLoginBonus.GetShuffleEtcList();
            for (int i = 0; i < dataArray.Count; i++)
            {
                array[i].UpdateView(dataArray[i]);
            }
        }

        public void OpenArray()
        {
            StartCoroutine(_OpenArray());
        }

        /// <summary>
        /// Starts each tile's flip animation and effect 0.2 seconds apart, then waits until every
        /// tile's animation has stopped before telling the popup the array is open.
        /// </summary>
        private IEnumerator _OpenArray()
        {
            foreach (LoginBonusHai hai in array)
            {
                hai.animation.Play("LoginBonusFlipHai");
                hai.PlayEffect();
                yield return new WaitForSeconds(0.2f);
            }

            foreach (LoginBonusHai hai in array)
            {
                while (hai.animation.isPlaying)
                {
                    // Polls again after a zero-second wait until this tile stops animating.
                    yield return new WaitForSeconds(0.0f);
                }
            }

            LoginBonusPopup popup = NGUITools.FindInParents<LoginBonusPopup>(gameObject);
            popup.FinishOpenArray();
        }

        public void DeleteHai(LoginBonusHai hai)
        {
            // The tile is removed from the list before it is destroyed, so later SetEnable and
            // flip loops no longer reach it.
            array.Remove(hai);
            Destroy(hai.gameObject);
        }

        public void SetEnable(bool isEnabled)
        {
            foreach (LoginBonusHai hai in array)
            {
                // Called with false to block further picks by turning off every tile's collider.
                hai.SetEnable(isEnabled);
            }
        }

        public void FinishShowArray()
        {
            LoginBonusPopup popup = NGUITools.FindInParents<LoginBonusPopup>(gameObject);
            popup.FinishShowArray();
        }

        public void FinishSelectHaiAnimation()
        {
            LoginBonusPopup popup = NGUITools.FindInParents<LoginBonusPopup>(gameObject);
            popup.FinishSelectHaiAnimation();
        }
    }
}
