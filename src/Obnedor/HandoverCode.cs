using System.Collections.Generic;

namespace Obnedor
{
    public class HandoverCode : ApiDataBase
    {
        /// <summary>
        /// 空のデータ
        /// </summary>
        public HandoverCode()
        {

        } // HandoverCode()


        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="requestData">Request data.</param>
        public HandoverCode(MFRequestData requestData) : base(requestData)
        {
            // Reads from the data field that the base constructor filled; the base constructor
            // throws ArgumentException first if the response was not a success.
            SetData(data);
        } // HandoverCode()


        public string Code { get; private set; }


        /// <summary>
        /// データをセット.
        /// </summary>
        /// <param name="data">Data.</param>
        public void SetData(Dictionary<string, object> data)
        {
            // Throws KeyNotFoundException if the response has no handover_code.
            Code = data["handover_code"].ToString();
        } // SetData()

    } // class HandoverCode

} // namespace Obnedor
