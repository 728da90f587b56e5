using System;
using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// リソース管理。 Load asks the server for the latest resource list and reports whether the
	/// bundles have to be loaded again (a new version); LoadAssetBundle fetches one bundle.
	/// </summary>
	public class ResourceManager : MonoBehaviour
	{
		public static ResourceManager Instance
		{
			get { return CommonManager.GetInstance().GetOptionManager<ResourceManager>(); }
		}

		/// <summary>
		/// true: a newer bundle version is to be loaded
		/// </summary>
		public Action<bool> Callback { get; set; }

		public ResourceList ResourceList { get; private set; }

		public void Load()
		{
			Indicator.Show();
			CommunicationUtil.ResourceList((MFRequestData result) => {
				Indicator.Stop();
				try {
					ResourceList = new ResourceList(result);
				} catch (ArgumentException) {
					PopupUtil.CommunicationError(result, true, Load);
					return;
				}
				int latest = ResourceList.LatestVersion.ToInt();
				bool isLoading = latest != PlayerPrefsManager.GetCurrentBundleVersion();
				if (isLoading) {
					PlayerPrefsManager.SetCurrentBundleVersion(latest);
				}
				ApplicationInfo.ResourceVersion = ResourceList.LatestVersion;
				if (Callback != null) { Callback(isLoading); }
			});
		}

		public void LoadAssetBundle(string root, string bundleName, int version, Action onFinish)
		{
			StartCoroutine(AssetBundleManager.Instance.Load(root, bundleName, version, onFinish, () => {
				PopupUtil.Error(true, () => { LoadAssetBundle(root, bundleName, version, onFinish); },
				                Localization.Get("error_network_connection"));
			}));
		}
	}
}
