/*
 * Shows a difficulty rating by activating the first Difficulty star sprites in the array.
 */
using UnityEngine;

namespace Obnedor
{
    public class DifficultyView : MonoBehaviour
    {
        [SerializeField]
        private UISprite[] levelStarSprites;
        private int difficulty;
        public int Difficulty
        {
            get { return difficulty; }
            set
            {
                difficulty = value;
                UpdateView();
            }
        }

        private void UpdateView()
        {
            for (int i = 0; i < levelStarSprites.Length; i++)
            {
                // Stars at or beyond the rating are left as they are and are only ever switched on
                // here. A rating above the array length activates all of them.
                if (i >= Difficulty)
                {
                    break;
                }
                levelStarSprites[i].gameObject.SetActive(true);
            }
        }
    }
}
