/*
 * MonoBehaviour holding a reference to a StageData asset; Start and Update do nothing.
 */
using UnityEngine;

using ShanghaiLib;

public class StageManager : MonoBehaviour
{
    public StageData stagedata = null;
	
	void Start()
	{
	
	}
	
	void Update()
	{
	
	}
}
