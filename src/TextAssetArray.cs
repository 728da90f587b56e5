/*
 * ScriptableObject asset that holds an array of text assets.
 */
using UnityEngine;

public class TextAssetArray : ScriptableObject
{
	public TextAsset[] assets;
}
