/*
 * Parses a resource list response into the latest resource root and version, plus dictionaries of
 * latest and changed resources.
 */
using System.Collections.Generic;

namespace Obnedor
{
	public class ResourceList : ApiDataBase
	{
		public string LatestResourceRoot { get; private set; }
		public string LatestVersion { get; private set; }
		public Dictionary<string, object> LatestResource { get; private set; }
		public Dictionary<string, object> ChangeResource { get; private set; }


		public ResourceList()
		{
		}

		public ResourceList(MFRequestData requestData)
			: base(requestData)
		{
			SetData(data);
		}

		public void SetData(Dictionary<string, object> data)
		{
			LatestResourceRoot = data["latest_resource_root"].ToString();
			LatestVersion = data["latest_version"].ToString();
			// The as casts leave these null, rather than throwing, when the value is not a
			// string-to-object dictionary.
			LatestResource = data["latest_resource"] as Dictionary<string, object>;
			ChangeResource = data["change_resource"] as Dictionary<string, object>;
		}
	}
}
