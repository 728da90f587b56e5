/*
 * Static score helpers: GRADE_POINT thresholds turn a point total into a grade index, and getGrade
 * packs that grade's name, sub-step and image name into a JSON string. CheckMaxScore and CheckRank
 * read fixed score thresholds keyed by HaiKazu, where 48, 72 and 108 have their own values and
 * every other count shares one set.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

public class ShLib {
	
	
	public static readonly int[] GRADE_POINT = {5,20,51,103,181,290,436,623,856,1142,
		1483,1888,2359,2903,3523,4226,5016,5898,6877,7958,
		9146,10445,11860,13397,15059,16853,18782,20851,23064,25426,
		27942,30616,33452,36455,39628,42977,46505,50217,54116,58206,
		62493,66979,71667,76564,81671,86992,92531,98292,104277,110492,
		116938,123619,130538,137697,145101,152752,160653,168806,177216,185883,
		194810,204001,213458,223182,233176,243442,253983,264801,275897,287272,
		298930,310870,323097,335609,348410,361500};
	public static readonly string[] GRADE_NAME = {"十級","九級","八級","七級","六級",
		"五級","四級","三級","二級","一級",
		"初段","二段","三段","四段","五段",
		"六段","七段","八段","九段","十段",
		"師範","家元","達人","仙人","上海ﾏｽﾀｰ",
		"上海神"};
	
	/// <summary>
	/// 点数に対応する階級を狙った配列位置を返す
	/// </summary>
	public static int getCurrentPointIndex(int point){
		int currentPoint = 0;
		int i;
		// Keeps the last index whose threshold is at or below point and stops at the first larger
		// one: 100 gives 2, since 51 ≤ 100 < 103; points below 5 also give 0.
		for (i = 0; i < GRADE_POINT.Length ; i++){
			if (GRADE_POINT[i] <= point){
				currentPoint = i;
			}else{
				break;
			}
		}
		return currentPoint;
	}
	
	/// <summary>
	/// 点数に対応する階級を思わせる文字列を返す
	/// </summary>
	public static string getGrade(int point){
		
		int nameIndex = getCurrentPointIndex(point);
		
		string gradeName = string.Empty;
        string imgName = string.Empty;
		// Three indices share a name: index 7 gives name 2, image 003 and sub-grade 1, and the top
		// index 75 is forced to sub-grade 2; index 0 takes the entry grade, image 000 and
		// sub-grade 2.
		if (nameIndex > 0){
			//階級
			int index = (nameIndex/3) % GRADE_NAME.Length;
			gradeName = GRADE_NAME[index];
            imgName = "stage_select_title_" + string.Format("{0:D3}", (nameIndex/3+1));
			//枝番
			if (nameIndex == GRADE_POINT.Length - 1){
				nameIndex = 2;
			}
		}else{
			gradeName = "入門";
            imgName = "stage_select_title_000";
			nameIndex = 2;
		}
		var data = new Dictionary<string,object>{{"Grade",gradeName},{"SubGrade",nameIndex%3}, {"imgName", imgName}};
		return Json.Serialize(data);
	}
	
	/// <summary>
	/// With aRank the result equals CheckRank's rank-2 threshold for the same HaiKazu, otherwise
	/// its rank-3 one: 72 gives 7000 or 8500.
	/// </summary>
	public static int CheckMaxScore(int HaiKazu, bool aRank){
		int ScoreMax = 30000;
		if (aRank){
			ScoreMax = 25000;
			if (HaiKazu==48){ScoreMax= 3000;}
			else if(HaiKazu==72) ScoreMax= 7000;
			else if(HaiKazu==108)ScoreMax= 12000;
		}else{
			if (HaiKazu==48){ScoreMax= 4100;}
			else if(HaiKazu==72) ScoreMax= 8500;
			else if(HaiKazu==108)ScoreMax= 15000;
		}
		return ScoreMax;
	}
	
	public static readonly Dictionary<STAGE_RANK,int> Rank2Point = new Dictionary<STAGE_RANK,int>() {
		{STAGE_RANK.B,100},
		{STAGE_RANK.A,170},
		{STAGE_RANK.S,302}
	};
	
	public static int CheckRank(int HaiKazu, int ScoreTotal){
		int Rank = 1;
		if (HaiKazu==48){
			if (ScoreTotal >= 4100){
				Rank = 3;
			}else if(ScoreTotal >= 3000){
				Rank = 2;
			}
		}else if(HaiKazu==72){
			if (ScoreTotal >= 8500){
				Rank = 3;
			}else if(ScoreTotal >= 7000){
				Rank = 2;
			}
		}else if(HaiKazu==108){
			if (ScoreTotal >= 15000){
				Rank = 3;
			}else if(ScoreTotal >= 12000){
				Rank = 2;
			}
		}else{
			if (ScoreTotal >= 30000){
				Rank = 3;
			}else if(ScoreTotal >= 25000){
				Rank = 2;
			}
		}
		return Rank;
	}
}
