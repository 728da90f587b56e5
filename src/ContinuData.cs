using UnityEngine;

/// <summary>
/// コンティニューデータをまとめたクラス.
/// </summary>
public class ContinuData
{
    /// <summary>
    /// Stage and random seed stored so an interrupted play can start again identically.
    /// </summary>
    public int StageNumber;         //開始時のStageNumber
    public int RandomSeed;     		//開始乱数

	public ContinuData()
	{
	}
}
