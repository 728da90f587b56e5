using UnityEngine;

namespace ShanghaiLib
{
	/// <summary>
	/// 牌のカテゴリ。 The board builder names the categories Characters ... Seasons and the sprite
	/// table names them NUMBER ... SOUZOU; each pair is one category, so the names are aliases with
	/// equal values. The values follow the sprite numbering order.
	/// </summary>
	public enum HaiTypeCategory
	{
		NUMBER = 1,
		CIRCLE = 2,
		WAN = 3,
		EWNS = 4,
		HAKU = 5,
		FLOWER = 6,
		SOUZOU = 7,

		Bamboos = NUMBER,
		Circlese = CIRCLE,
		Characters = WAN,
		Winds = EWNS,
		Dragons = HAKU,
		Flowers = FLOWER,
		Seasons = SOUZOU,
	}
}
