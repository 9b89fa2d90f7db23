/*
 * Keeps guild level rows with per-level and cumulative XP plus level rewards. Rows are found by XP
 * or by level by scanning Items in stored order. The highest level is computed once and then
 * cached.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata {
    public class GuildExperienceDataWrapper : BaseGameData<GuildExperienceData, string>
    {
        int _maxLevel = -1;
        /// <summary>
        /// Returns the first row in Items order whose ExpTotal reaches xp, so it assumes rows are
        /// ordered by ascending total. Example: totals of 100 and 250 with xp 120 give the second
        /// row; xp above every total gives null.
        /// </summary>
        public GuildExperienceData FindByXP(int xp)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].ExpTotal >= xp)
                {
                    return Items[i];
                }
            }
            return null;
        }

        public GuildExperienceData FindByLevel (int level)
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


        /// <summary>
        /// A value of -1 marks the cache as unset. An empty table caches 0 and is never rescanned,
        /// even if Items is filled later.
        /// </summary>
        public int GetMaxLevel()
        {
            if (_maxLevel < 0) {
                SetMaxLevel();
            }

            return _maxLevel;
        }

        void SetMaxLevel()
        {
            int maxLv = 0;
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].Level > maxLv) {
                    maxLv = Items[i].Level;
                }
            }

            _maxLevel = maxLv;
        }
    }

    public class GuildExperienceData
    {
        [JsonProperty("level")]
        public int Level;

        [JsonProperty("exp_req")]
        public int ExpRequired;

        [JsonProperty("exp_tot")]
        public int ExpTotal;

		/// <summary>
		/// Defaults to an empty list when the JSON omits rewards.
		/// </summary>
		[JsonProperty("rewards")]
		public List<GamedataKeyValueStringInteger> rewards = new List<GamedataKeyValueStringInteger>();
	}
}
