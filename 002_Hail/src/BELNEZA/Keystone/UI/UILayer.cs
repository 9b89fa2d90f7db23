using System;

namespace Hail.UI
{
	/// <summary>
	/// Implicit values run from BATTLE = 0 to CRITICAL = 6 in declared order; NUM_UILayer counts them.
	/// </summary>
	public enum UILayer
	{
		BATTLE,
		SCREEN,
		OVERLAY,
		POPUP,
		DIALOGUE,
		LOADING,
		CRITICAL,
		NUM_UILayer
	}
}

namespace BELNEZA.Keystone.UI
{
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
