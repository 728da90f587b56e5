using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// ポップアップの親。 Every popup is created under it, so a child here means a popup is open.
	/// </summary>
	public class PopupRoot : MonoBehaviour
	{
	}
}
