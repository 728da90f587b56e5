/*
 * Wraps a purchase check response as one integer read from is_purchase; the data constructor runs
 * the empty one first.
 */
using System.Collections.Generic;

namespace Obnedor
{
	public class ShopIspurchase
	{
		public int IsPurchase { get; private set; }

		public ShopIspurchase()
		{
		}

		public ShopIspurchase(Dictionary<string, object> data) : this()
		{
			SetData(data);
		}
	
		public void SetData(Dictionary<string, object> data)
		{
			IsPurchase = ObnedorTools.ToInt(data["is_purchase"]);
		}
	}
}
