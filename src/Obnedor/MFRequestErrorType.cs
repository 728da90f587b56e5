using System;

namespace Obnedor
{
	/// <summary>
	/// 通信エラーの種類。 Flags, so one request can carry several; "no error" is written Non, None or
	/// Success.
	/// </summary>
	[Flags]
	public enum MFRequestErrorType
	{
		Non = 0,
		None = Non,
		Success = Non,
		Http = 1 << 0,
		SunServer = 1 << 1,
		InvalidJSON = 1 << 2,
		NotConnect = 1 << 3,
		AppVersion = 1 << 4,
		ResourceVersion = 1 << 5,
		Maintenance = 1 << 6,
		Abort = 1 << 7,
		TimeOut = 1 << 8,
		All = Http | SunServer | InvalidJSON | NotConnect | AppVersion | ResourceVersion | Maintenance | Abort | TimeOut,
	}
}
