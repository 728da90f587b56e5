using System.Collections.Generic;

namespace Obnedor
{
    public class MainLoginBonus : ApiDataBase
    {
        /// <summary>
        /// 空のデータ
        /// </summary>
        public MainLoginBonus()
        {
            List = new List<Data>();
        } // MainLoginBonus()


        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="requestData">Request data.</param>
        public MainLoginBonus(MFRequestData requestData) : base(requestData)
        {
            List = new List<Data>();
            SetData(data);
        } // MainLoginBonus()

        /// <summary>
        /// データリスト
        /// </summary>
        /// <value>The list.</value>
        public List<Data> List { get; private set; }

        /// <summary>
        /// ヒット番号.
        /// </summary>
        /// <value>The hit no.</value>
        public int HitNo { get; private set; }

        /// <summary>
        /// リストのサイズ.
        /// </summary>
        /// <value>The size of the list.</value>
        public int ListNum { get; private set; }

        /// <summary>
        /// 継続アイテム.
        /// </summary>
        /// <value>The continue item.</value>
        public string ContinueItem { get; private set; }

        /// <summary>
        /// 継続アイテム数.
        /// </summary>
        /// <value>The continue item number.</value>
        public int ContinueItemNum { get; private set; }

        /// <summary>
        /// 継続日数.
        /// </summary>
        /// <value>The continue dates.</value>
        public int ContinueDates { get; private set; }

        /// <summary>
        /// データをセット.
        /// </summary>
        /// <param name="data">Data.</param>
        public void SetData(Dictionary<string, object> data)
        {
            var listData = data["list"].ToSimpleDictionary();

            // The list comes as an object keyed "0", "1", and so on; this assumes the keys are
            // consecutive from 0.
            for (int i = 0; i < listData.Count; i++)
            {
                var itemData = listData[i.ToString()].ToSimpleDictionary();

                List.Add(new Data
                {
                    item = itemData["item"].ToString(),
                    num = itemData["num"].ToInt(),
                    mode = itemData["mode"].ToInt(),
                });
            }

            HitNo = data["hit_no"].ToInt();

            ListNum = data["list_num"].ToInt();

            ContinueItem = data["continue_item"].ToString();

            ContinueItemNum = data["continue_item_num"].ToInt();

            ContinueDates = data["continue_dates"].ToInt();
        } // SetData()


        /// <summary>
        /// 抽選データ取得
        /// </summary>
        /// <returns>The hit data.</returns>
        public Data GetHitData()
        {
            // HitNo is used directly as an index into List, so it counts from 0.
            return List[HitNo];
        } // GetHitData


        /// <summary>
        /// 抽選データを省いた一覧
        /// </summary>
        /// <returns>The shuffle etc list.</returns>
        public List<Data> GetShuffleEtcList()
        {
            // リクエストデータをコピー
            List<Data> retList = new List<Data>(List);

            // 抽選データを省く
            retList.RemoveAt(HitNo);

            // リストをシャッフル
            ShuffleList(ref retList);

            return retList;
        } // GetShuffleEtcList()


        // リストをシャッフル
        void ShuffleList(ref List<Data> list)
        {
            // A new Random is seeded from the clock on each call, so two calls close together can
            // produce the same order.
            System.Random random = new System.Random();

            // Each step swaps slot i with a random slot from i on, so every order is equally likely.
            for (int i = 0; i < list.Count; i++)
            {
                int ri = random.Next(i, list.Count);
                var tmp = list[ri];
                list[ri] = list[i];
                list[i] = tmp;
            }
        }// ShuffleList()


        /// <summary>
        /// データ.
        /// </summary>
        public class Data
        {
            public string item;
            public int num;
            public int mode;
        } // class

    } // class

} // namespace
