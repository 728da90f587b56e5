using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// タイトルの粒子の親。 Once its particle has risen out of the screen (isFinish), it is removed.
	/// </summary>
	public class Element_Gravity : MonoBehaviour
	{
		public bool isFinish = false;

		void Update()
		{
			if (isFinish) {
				Destroy(gameObject);
			}
		}
	}
}
