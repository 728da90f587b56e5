using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// 星座エリア。 Area i (1..12) is the flag 1 &lt;&lt; (i - 1); NON is no area. CAT lies above
	/// every area: numbering the stages across areas, each area then takes 100 numbers, the first
	/// area's extra five folded into its start, so its stages up to 25 keep the first background.
	/// </summary>
	public enum SELECTED_AREA
	{
		NON = 0,
		MOUSE = 1 << 0,
		COW = 1 << 1,
		TIGER = 1 << 2,
		RABBIT = 1 << 3,
		DRAGON = 1 << 4,
		SNAKE = 1 << 5,
		HORSE = 1 << 6,
		SHEEP = 1 << 7,
		MONKEY = 1 << 8,
		CHICKEN = 1 << 9,
		DOG = 1 << 10,
		WILDBOAR = 1 << 11,
		CAT = 1 << 12,
	}
}
