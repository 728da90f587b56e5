/*
 * Builds the list of shop items, either from StoreData records or from a server response.
 * StoreData entries carry a price and a fixed item type of "item". Response entries take their
 * type from the data and leave the price unset. Every entry starts as a valid product.
 */
using System.Collections.Generic;

namespace Obnedor
{
	public class ShopList : ApiDataBase
	{
		public class ShopData
		{
			public int itemID;
			public string itemType;
			public string productID;
			public int display;
			public string linkItemID;
			public int crystalNum;
			public string price;

			public bool productValid; // 無効な商品の場合は false（Validate false if there is no relevant data）

			
			public ShopData()
			{
			}

			public void OverridePrice(FWProductInfo productInfo)
			{
				// Missing product info marks the entry invalid; when product info is present, the
				// entry is left as it is.
				if (productInfo == null)
				{
					productValid = false;
					return;
				}
			}
		}


		public List<ShopData> ShopDatas { get; private set; }


		public ShopList()
		{
			ShopDatas = new List<ShopData>();
		}

		public ShopList(List<StoreData> storeList)
		{
			ShopDatas = new List<ShopData>();
            foreach (var item in storeList)
            {
               	// The item ID string goes through int.Parse, which throws on a non-numeric value.
               	ShopDatas.Add(new ShopData()
               	{
         			itemID = int.Parse(item.itemID),
          			itemType = "item",
          			productID = item.productID,
          			display = item.display,
          			linkItemID = item.linkProductID,
          			crystalNum = item.crystalNum,
          			price = item.price,
					productValid = true
                });
			}
			
		}

		public ShopList(MFRequestData requestData)
			: base(requestData)
		{
			ShopDatas = new List<ShopData>();
			SetData(data);
		}
		
		public void SetData(Dictionary<string, object> data)
		{
			// Response entries are read by keys "0" to Count-1.
			for( int i = 0; i < data.Count; i++ )
			{
				var childData = ObnedorTools.ToSimpleDictionary( data[i.ToString()] );

				ShopDatas.Add( new ShopData()
				{
					itemID = 		ObnedorTools.ToInt( childData[ "item_id" ] ),
					itemType = 		childData[ "item_type" ].ToString(),
					productID = 	childData[ "product_id" ].ToString(),
					display = 		ObnedorTools.ToInt(	childData[ "display"]	),
					linkItemID = 	childData[ "link_item_id"].ToString() ,
					crystalNum = 	ObnedorTools.ToInt( childData[ "crystalnum"]	),
					productValid =	true
				});
			}
		}
	}

	
}
