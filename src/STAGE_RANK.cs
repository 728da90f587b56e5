using UnityEngine;

/// <summary>
/// ステージのクリアランク。 Ordered, so a better rank has a larger value; NON and NONE both mean not
/// ranked yet.
/// </summary>
public enum STAGE_RANK
{
	NONE = 0,
	NON = NONE,
	B = 1,
	A = 2,
	S = 3,
}
