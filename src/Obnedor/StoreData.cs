/*
 * Describes one store product, built from a server dictionary and optionally updated with store
 * product info. The constructor copies only the keys that are present, leaving strings null and
 * numbers zero otherwise, and marks the product valid. OverridePrice marks the product invalid
 * when no product info exists, or refreshes the price and display text from it.
 */
using System;
using System.Collections.Generic;

namespace Obnedor
{
	public class StoreData
	{
		public string itemID { get; private set; }

		public string productID { get; private set; }

		public string linkProductID { get; private set; }

		public int wingNum { get; private set; }

		public int crystalNum { get; private set; }

		public int freepass { get; private set; }

		public string price { get; private set; }

		public string title { get; private set; }

		public string description { get; private set; }

		public int display { get; private set; }

		public bool productValid { get; private set; }	// 無効な商品の場合は false

		public StoreData(Dictionary<string, object> data)
		{
			if (data.ContainsKey("item_id"))
			{
				itemID = data["item_id"].ToString();
			}

			if (data.ContainsKey("product_id"))
			{
				productID = data["product_id"].ToString();
			}

			if (data.ContainsKey("link_item_id"))
			{
				linkProductID = data["link_item_id"].ToString();
			}

			if (data.ContainsKey("wingnum"))
			{
				wingNum = ObnedorTools.ToInt(data["wingnum"]);
			}

			if (data.ContainsKey("crystalnum"))
			{
				crystalNum = ObnedorTools.ToInt(data["crystalnum"]);
			}

			if (data.ContainsKey("freepath"))
			{
				freepass = ObnedorTools.ToInt(data["freepath"]);
			}

			if (data.ContainsKey("price"))
			{
				price = data["price"].ToString();
			}

			if (data.ContainsKey("title"))
			{
				title = data["title"].ToString();
			}

			if (data.ContainsKey("description"))
			{
				description = data["description"].ToString();
			}

			if (data.ContainsKey("display"))
			{
				display = ObnedorTools.ToInt(data["display"]);
			}
			
			productValid = true;
		}

		public void OverridePrice(FWProductInfo fwpi)
		{
			if (fwpi == null)
			{
				productValid = false;
				return;
			}

			string tsProductID = fwpi.productId;
			// Concatenating with an empty string turns a null locale price into an empty string,
			// so the length check below works.
			string strPriceLocale = string.Empty + fwpi.priceLocale;

			// Nothing is overwritten unless the product IDs are equal, and each value is replaced
			// only when the store gives a non-empty one.
			if (tsProductID.CompareTo(productID) == 0)
			{
				if (strPriceLocale.Length > 0)
				{
					price = strPriceLocale;
				}
				if (fwpi.title.Length > 0)
				{
					title = fwpi.title;
				}
				if (fwpi.description.Length > 0)
				{
					description = fwpi.description;
				}
			}
		}
	}
}
