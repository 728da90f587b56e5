using UnityEngine;

/// <summary>
/// 牌のグローバルシャドウ (A to D) の表示フラグ。 HaiDisplayObject.CheckShadowFlag sets which
/// neighbours cover the shadow; each frame the four flags follow: A hides under a tile on top, B
/// under a right neighbour a little higher, C under one on the same row, and the corner D under any
/// of them.
/// </summary>
public class HaiShadowObject : MonoBehaviour
{
	public bool[] shadowFlags = new bool[4];
	public bool setTop;
	public bool setRightA;
	public bool setRightB;

	void LateUpdate()
	{
		shadowFlags[0] = !setTop;
		shadowFlags[1] = !setRightA;
		shadowFlags[2] = !setRightB;
		shadowFlags[3] = !(setTop || setRightA || setRightB);
	}
}
