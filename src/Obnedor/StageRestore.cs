/*
 * Parses a stage restore response into a single stage number read from the stageno key.
 */
using System.Collections.Generic;

namespace Obnedor
{
	public class StageRestore : ApiDataBase
	{
		public int StageNo { get; private set; }


		public StageRestore()
		{
		}

		public StageRestore(MFRequestData requestData)
			: base(requestData)
		{
			SetData(data);
		}

		public void SetData(Dictionary<string, object> data)
		{
			StageNo = ObnedorTools.ToInt(data["stageno"]);
		}
	}	
}
