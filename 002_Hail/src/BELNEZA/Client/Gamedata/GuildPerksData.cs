/*
 * Holds per-level guild perk values, such as XP and SC increases and card discounts, and finds the
 * row for a level by scanning Items.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata {
    public class GuildPerksDataWrapper : BaseGameData<GuildPerksData, string>
    {

        /// <summary>
        /// Returns the first row with that level, searching in stored order, or null if there is
        /// none.
        /// </summary>
        public GuildPerksData FindByLevel (int level)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].Level == level)
                {
                    return Items[i];
                }
            }
            return null;
        }
    }

    public class GuildPerksData
    {
        /// <summary>
        /// The JSON key id supplies the level number.
        /// </summary>
        [JsonProperty("id")]
        public int Level;

        [JsonProperty("xp_inc")]
        public float  ExpIncrease;

        [JsonProperty("sc_inc")]
        public float SCIncrease;

        [JsonProperty("card_dec")]
        public float CardDiscount;

        [JsonProperty("free_token_qty")]
        public int FreeChestQty;

		/// <summary>
		/// Defaults to an empty list when the JSON omits quest_item_inc.
		/// </summary>
		[JsonProperty("quest_item_inc")]
		public List<GamedataKeyValueStringFloat> questItemsIncrease = new List<GamedataKeyValueStringFloat> ();

	}
}
