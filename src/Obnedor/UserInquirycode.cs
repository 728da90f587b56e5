/*
 * Parses an inquiry code response into one string taken from the inquirycode key.
 */
using System.Collections.Generic;

namespace Obnedor
{
	public class UserInquirycode : ApiDataBase
	{
		public string Code { get; private set; }


		public UserInquirycode()
		{
		}

		public UserInquirycode(MFRequestData requestData)
			: base(requestData)
		{
			SetData(data);
		}

		public void SetData(Dictionary<string, object> data)
		{
			Code = data["inquirycode"].ToString();
		}

	}
}
