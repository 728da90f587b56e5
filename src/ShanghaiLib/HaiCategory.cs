using UnityEngine;

namespace ShanghaiLib
{
	/// <summary>
	/// 得点用の牌カテゴリ。 Compared as numbers with HaiTypeCategory: FISH and FRUIT score 9, BALL,
	/// BIRD and FLOWER score 7, as the mini game's categories 7/8 and 4/5/6 do.
	/// </summary>
	public enum HaiCategory
	{
		BALL = 4,
		BIRD = 5,
		FLOWER = 6,
		FISH = 7,
		FRUIT = 8,
	}
}
