// Stand-in for the Tapjoy offer-wall plug-in: the offer wall is only logged, and the player holds
// no points unless a test's own call gives some.
using UnityEngine;

namespace Obnedor
{
	public class TapjoyInterface : MonoBehaviour
	{
		public virtual void UpdateNowPoint(int point) { }
		public virtual void CantGetPoint() { }
		public virtual void CantConnect() { }
	}

	public class TapjoyManager : MonoBehaviour
	{
		public const int NON = 0;
		public const int SUCCESS = 1;
		internal const int FAILED = 2;

		// The points the offer wall holds for this player; only a test sets them.
		internal static int points;

		int spendStatus = NON;

		public int myTapjoyPoint;

		public int GetNowPointFromServer()
		{
			return points;
		}

		public void GetTapPoints(TapjoyInterface listener)
		{
			myTapjoyPoint = points;
			listener.UpdateNowPoint(points);
		}

		public void ShowOffers()
		{
			Debug.Log("[Tapjoy] offer wall shown (stand-in: no offers)");
		}

		public void SpendPoint(int point)
		{
			spendStatus = point <= points ? SUCCESS : FAILED;
			if (spendStatus == SUCCESS) points -= point;
			myTapjoyPoint = points;
		}

		public int getSpendStatus()
		{
			return spendStatus;
		}
	}
}
