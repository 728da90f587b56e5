/*
 * Serializable record pairing a product ID with a paid flag and an array of stage numbers.
 */
using UnityEngine;

[System.Serializable]
public class UnlockItemData
{
    public bool isPaymented = false;
    public string productID;
    public int[] lockStageNumbers;
}
