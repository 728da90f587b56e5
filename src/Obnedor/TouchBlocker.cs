using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// 画面全体のタッチを遮る。 Its collider covers the screen while the object is active.
	/// </summary>
	[RequireComponent(typeof(BoxCollider))]
	public class TouchBlocker : MonoBehaviour
	{
	}
}
