/*
 * Holds shared game constants: counts, stage limits, crystal piece costs for items, a prefab path
 * and a disabled button colour.
 */
using UnityEngine;

namespace Obnedor {
public sealed class Consts
{

	// 数
	public const string IMAGE_PREFAB_PATH = "Prefabs/Shanghai/BossAnimation";
	public static readonly int[] EXPERIENCE_WITH_RANK_TABLE = new int[]{0,100, 170, 302};
	public const int MAX_STAMINA_CNT = 99;
	public const int GIVE_BONUS_CRYSTAL_CNT = 5;
	public const int RECOVER_STAMINA_CNT = 5;
	public const int NO_EXEC_RECOVER_STAMINA_CNT = 5;

	public const int MAX_CRYSTAL_PIECE_COUNT = 60250;
	public const int NEED_CRYSTAL_PIECE_COUNT = 100;
	public const int MAX_STAGE_RETRY_COUNT = 3;
	public const int INFINITE_STAGE_RETRY_COUNT = 4;
	/// <summary>
	/// 30*60 gives 1800, which the name marks as seconds.
	/// </summary>
	public const int RECOVER_STAMINA_SECOND = 30*60;
	public const int CHARACTER_LIMIT_HANDOVER_CODE = 8;
	public const int CHINESE_ZODIAC_COUNT = 12;
	public const int AREA_CONSTELLATION_COUNT = 5;
	public const int CONSTELLATION_STAGE_COUNT = 20;
	public const int EXTRA_MOUSE_AREA_STAGE_COUNT = 5;
	/// <summary>
	/// Derived so it follows its inputs: 20 stages times 5 constellations gives 100.
	/// </summary>
	public const int AREA_STAGE_COUNT = CONSTELLATION_STAGE_COUNT*AREA_CONSTELLATION_COUNT;

	// アイテム
	public const int NEED_HINT_CRYSTAL_PIECE = 1;
	/// <summary>
	/// Evaluates to 8; the retry cost below evaluates to 30.
	/// </summary>
	public const int NEED_UNDO_CRYSTAL_PIECE = 2*4;
	public const int NEED_RETRY_CRYSTAL_PIECE = 5*6;

	// 色
	public static readonly Color DISABLE_BUTTON_COLOR = Color.gray;
}
}
