/*
 * ScriptableObject holding the stage list, whose columns mix designer settings with user progress.
 * UpdateStageInfo fills score, free play and clear rank from server stage data.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ShanghaiLib;
using Obnedor;

public class StageData : ScriptableObject
{
	public List<StageDataColumn> StageList = new List<StageDataColumn>();
}

[Serializable]
public class StageDataColumn : ICloneable
{
    public int StageNum;
    public TextAsset DatFile;

    public int RandomNum;
    public int StackingCount;
    public float Set24Rate;
    public int StageLevel;

    public bool isRankUp;
    public int ScoreBase;
    public int Mode;

    // ユーザデータの格納先
    public bool isCurrent;
    public bool isLock;
    public bool isCleared;

    //クリアランク
    public int ClearedRank;
    public int bestTime = -1;
    public int bestScore = -1;
    public int freePlay = 0;

    public object Clone()
    {
        // Makes a shallow copy, so the clone shares the same DatFile asset.
        return this.MemberwiseClone();
    }

    public override string ToString()
    {
        return string.Format("[StageDataColumn]");
    }

	public void UpdateStageInfo(StageInfo.StageData data)
	{
		int totalHai = ShanghaiManager.getHaiNumFromDatFile(DatFile.bytes);
		this.bestScore = data.score;
		this.freePlay = data.freePlay;

		// A score of -1 means not cleared and gives rank 0; any other score is ranked against the
		// count that getHaiNumFromDatFile reads from the stage file.
		if (data.score == -1)
			this.ClearedRank = 0;
		else
			this.ClearedRank = ShLib.CheckRank(totalHai, data.score);
	}
}
