/*
 * Turns a successful news response into a list of news entries plus one combined info string. The
 * base constructor checks the response and fills data; SetData then reads the entries by their
 * index keys and builds InfoText from each entry's release time and message. InfoText is built
 * only from entries added through SetData.
 */
using System.Collections.Generic;
using System;
using System.Globalization;

namespace Obnedor
{
    public class MainNews : ApiDataBase
    {
        /// <summary>
        /// 空のデータ
        /// </summary>
        public MainNews()
        {
            // The empty constructor leaves InfoText null, since SetData never runs.
            NewsList = new List<News>();
        } // MainNews()


        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="requestData">Request data.</param>
        public MainNews(MFRequestData requestData) : base(requestData)
        {
            NewsList = new List<News>();
            SetData(data);
        } // MainNews()


        /// <summary>
        /// ニュース一覧
        /// </summary>
        /// <value>The news list.</value>
        public List<News> NewsList { get; private set; }


        /// <summary>
        /// インフォテキスト
        /// </summary>
        /// <value>The info text.</value>
        public string InfoText { get; private set; }


        /// <summary>
        /// データをセット.
        /// </summary>
        /// <param name="data">Data.</param>
        public void SetData(Dictionary<string, object> data)
        {
            // ニュース一覧
            for (int i = 0; i < data.Count; i++)
            {
                // Entries are keyed "0" to Count - 1, so three entries are read from "0", "1" and
                // "2"; a gap in the keys makes the indexer throw.
                var itemData = data[i.ToString()].ToSimpleDictionary();

                // SetData appends rather than replaces, so calling it twice duplicates the
                // entries.
                NewsList.Add(new News
                {
                    NewsId = itemData["news_id"].ToInt(),
                    Subject = itemData["subject"].ToString(),
                    Message = itemData["message"].ToString(),
                    ReleaseTime = itemData["release_time"].ToString(),
                    Url = itemData["url"].ToString(),
                });
            }

            // お知らせの文字列を生成
            InfoText = CreateInfoText();
        } // SetData()


        /// <summary>
        /// お知らせテキストを生成
        /// </summary>
        /// <returns>The info text.</returns>
        private string CreateInfoText()
        {
            var text = string.Empty;

            foreach (var item in NewsList)
            {
                // ReleaseTime must be exactly fourteen digits in yyyyMMddHHmmss form, or
                // ParseExact throws FormatException and SetData fails.
                DateTime releaseTime = DateTime.ParseExact(item.ReleaseTime, "yyyyMMddHHmmss", DateTimeFormatInfo.InvariantInfo);

                // Each entry becomes a bracketed short date in the current culture's format, then
                // the message and a run of spaces, all joined into one string.
                text += string.Format("[{0}] {1}          ", releaseTime.ToShortDateString(), item.Message);
            }

            return text;
        } // CreateInfoText()


        /// <summary>
        /// ニュースクラス
        /// </summary>
        public class News
        {
            public int NewsId;
            public string Subject;
            public string Message;
            public string ReleaseTime;
            public string Url;
        } // class

    } // class

} // namespace
