namespace Obnedor
{
	/// <summary>
	/// アプリ情報 (sent with every request and shown on the title)
	/// </summary>
	public sealed class ApplicationInfo
	{
		public static string AppVersion
		{
			get { return "1.0.0"; }
		}

		/// <summary>
		/// 1: iOS
		/// </summary>
		public static string PlatformID
		{
			get { return "1"; }
		}

		public static string ResourceVersion { get; set; }

		public static string LoadingResourceVersion { get; set; }

		static ApplicationInfo()
		{
			ResourceVersion = "0";
			LoadingResourceVersion = string.Empty;
		}
	}
}
