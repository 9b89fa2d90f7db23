using UnityEngine;

namespace Hail
{
    public partial class Constants
	{
        // shared dirs
        public const string CORE_DIR = "Core/";

        // prefabs
        public const string GAME_MANAGERS_PREFAB = "pf_core_game_managers";
        public const string DOWNLOAD_MANAGER_PREFAB = "download_manager";
		public const string POOL_MANAGER_PREFAB = "pool_manager";

        // time constants
        public class TimeConstants
		{
			// Time conversions
			public const int SECONDS_IN_DAY = 86400;
			/// <summary>
			/// An hour is 3600 seconds and a day is 86400, so 24 hours make one day; a week is 7 *
			/// 86400 = 604800 seconds.
			/// </summary>
			public const int SECONDS_IN_HOUR = 3600;
			public const int DAYS_IN_WEEK = 7;
		}
		// end time constants
	}
	// end class constants
}
// end hail namespace
