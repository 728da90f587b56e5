using UnityEngine;

namespace ShanghaiLib
{
	/// <summary>
	/// 積み込みの種類 (the arrangements matMake plants before assigning faces).
	/// </summary>
	public enum StackingType
	{
		StripAABB,
		StripABAB,
		StripABAO,
		StripABXXAB,
		StripAAXXBB,
		Overlap,
	}
}
