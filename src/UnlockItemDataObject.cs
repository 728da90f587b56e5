/*
 * ScriptableObject asset that holds an array of UnlockItemData records.
 */
using UnityEngine;

public class UnlockItemDataObject : ScriptableObject
{
    public UnlockItemData[] list = null;
}
