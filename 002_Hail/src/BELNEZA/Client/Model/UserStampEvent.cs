/*
 * Compares a user's stamp counts with the thresholds in the event's configuration to report which
 * rewards can be claimed, and maps store sections to the configured reward strings. UserStampEvent
 * holds the user's HC, SC and chest counts, and StampEvent holds the matching thresholds and
 * rewards.
 */
using Newtonsoft.Json;

using Hail.UI;

namespace BELNEZA.Client.Model
{
	public class UserStampEvent
	{
		[JsonProperty( "e_id" )]
		public string ID;
		[JsonProperty( "hc_count" )]
		public int HCCount;
		[JsonProperty( "sc_count" )]
		public int SCCount;
		[JsonProperty( "chest_count" )]
		public int ChestCount;
		[JsonProperty( "config" )]
		public StampEvent StampEvent;

		public bool HasUnclaimedRewards()
		{
			return HasUnclaimedHCRewards() || HasUnclaimedSCRewards() || HasUnclaimedChestRewards();
		}

		public bool HasUnclaimedHCRewards()
		{
			// A reward becomes claimable once the count reaches its threshold, for example 5 of 5
			// or 6 of 5. A threshold of 0 disables the check, so that reward never reports as
			// claimable. StampEvent must be non-null here and in the two checks below.
			return HCCount >= StampEvent.HCCount && StampEvent.HCCount != 0;
		}

		public bool HasUnclaimedSCRewards()
		{
			return SCCount >= StampEvent.SCCount && StampEvent.SCCount != 0;
		}

		public bool HasUnclaimedChestRewards()
		{
			return ChestCount >= StampEvent.ChestCount && StampEvent.ChestCount != 0;
		}

		public string GetRewardForSection( StoreController.Section section )
		{
			if( section == StoreController.Section.SoftCurrency ) return StampEvent.SCReward;
			if( section == StoreController.Section.HardCurrency ) return StampEvent.HCReward;
			if( section == StoreController.Section.Chests ) return StampEvent.ChestReward;

			// Any section other than SoftCurrency, HardCurrency or Chests gets an empty string.
			return string.Empty;
		}
	}

	public class StampEvent
	{
		[JsonProperty( "_id" )]
		public string ID;
		[JsonProperty( "hc_count" )]
		public int HCCount;
		[JsonProperty( "hc_reward" )]
		public string HCReward;
		[JsonProperty( "sc_count" )]
		public int SCCount;
		[JsonProperty( "sc_reward" )]
		public string SCReward;
		[JsonProperty( "chest_count" )]
		public int ChestCount;
		[JsonProperty( "chest_reward" )]
		public string ChestReward;
		[JsonProperty( "start_time" )]
		public long StartsAt;
		[JsonProperty( "end_time" )]
		public long EndsAt;
		[JsonProperty( "is_active" )]
		public bool IsActive;
	}
}
