using System;

namespace BELNEZA.Keystone.UI
{
	/// <summary>
	/// Implicit values run from NONE = 0 to CRITICAL = 7 in declared order.
	/// </summary>
	public enum UILayer
	{
		NONE,
		BATTLE,
		SCREEN,
		OVERLAY,
		POPUP,
		DIALOGUE,
		LOADING,
		CRITICAL
	}

	/// <summary>
	/// These are bit flags. UI | SERVER is 3, and NONE = 0 means no bit is set.
	/// </summary>
	[Flags]
	public enum ThrobberTypes
	{
		NONE		= 0,
		UI			= 1,
		SERVER		= 1 << 1,
		BATTLE		= 1 << 2,
		TUTORIAL	= 1 << 3,
		HEARTBEAT	= 1 << 4
	}
}
