using System;
using System.Collections.Generic;

namespace Obnedor
{
    public class ApiDataBase
    {
        /// <summary>
        /// データ
        /// </summary>
        protected Dictionary<string, object> data;


        /// <summary>
        /// 空のデータ
        /// </summary>
        public ApiDataBase()
        {

        } // ApiDataBase()


        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="requestData">Request data.</param>
        public ApiDataBase(MFRequestData requestData)
        {
            // Every failure is raised as ArgumentException, which the callers catch to show the
            // communication error popup.
            if (requestData.errorType != MFRequestErrorType.Non)
            {
                // 不明なエラー
                throw new ArgumentException();
            }

            // 正常終了ではない
            if (requestData.responseCode != "2000")
            {
                throw new ArgumentException();
            }

            // 受け取ったデータ
            data = requestData.data.ToSimpleDictionary();

            // A null result here means requestData.data could not be read as a dictionary.
            if (data == null)
            {
                throw new ArgumentException();
            }

            // This keeps the raw data re-serialized, for use after parsing.
            JsonString = MiniJSON.Json.Serialize(requestData.data);

        } // ApiDataBase()


        /// <summary>
        /// JSON文字列
        /// </summary>
        /// <value>The json string.</value>
        public string JsonString { get; private set; }

    } // class

} // namespace
