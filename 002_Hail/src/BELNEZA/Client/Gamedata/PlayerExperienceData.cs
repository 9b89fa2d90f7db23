/*
 * Extends ExperienceData with PvE energy caps, level-up rewards and unlock IDs. The wrapper
 * answers level questions: progress toward the next level, the XP a level requires, and the
 * highest level. GetLevelDrops turns a level's rewards into ProductDrop entries by resolving each
 * key through Consumables.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using BELNEZA.Keystone;
using BELNEZA.Client.Model;

namespace BELNEZA.Client.Gamedata {
    public class PlayerExperienceDataWrapper : BaseGameData<PlayerExperienceData, int>
    {
        int _maxLevel = -1;

        /// <summary>
        /// Divides xp by the XpReq of the row for level + 1 and caps the result at 1. With no such
        /// row it returns 1. Example: level 4 with xp 150, where level 5 has XpReq 600, gives 0.25.
        /// </summary>
        public float CompletedLevelPercentage(int level, int xp) {
            ExperienceData nextLevel = FindByPK(level+1);
            if(nextLevel == null) {
                return 1;
            }
            float pct = ((float)xp / (float) nextLevel.XpReq);
            if(pct > 1) {
                pct = 1;
            }
            return pct;
        }

        /// <summary>
        /// Cached after the first call, with -1 meaning unset. An empty table caches 0.
        /// </summary>
        public int GetMaxLevel() {
            if (_maxLevel < 0) {
                SetMaxLevel();
            }
            return _maxLevel;
        }

        void SetMaxLevel() {
            int maxLv = 0;
            for(int i = 0; i < Items.Count; i++) {
                if (Items[i].Level > maxLv) {
                    maxLv = Items[i].Level;
                }
            }
            _maxLevel = maxLv;
        }

        /// <summary>
        /// Returns 0 when no row exists for nextLevel.
        /// </summary>
        public int GetRequiredXpForLevel(int nextLevel)
        {
            ExperienceData data = FindByPK(nextLevel);
            if(data == null)
            {
                return 0;
            }
            return (data.XpReq);
        }
    }

    public class PlayerExperienceData : ExperienceData
    {
        [JsonProperty("e_pve_max")]
        public int MaxPVEEnergy;

        [JsonProperty("rewards")]
        public List<GamedataKeyValueStringInteger> LevelUpRewards;

        [JsonProperty("unlock")]
        public List<string> UnlockIDs;

        /// <summary>
        /// Skips reward keys that Consumables does not know, so the list may be shorter than
        /// LevelUpRewards. It is empty, never null, when there are no rewards.
        /// </summary>
        public List<ProductDrop> GetLevelDrops() {

            List<ProductDrop> data = new List<ProductDrop>();

            if(LevelUpRewards == null || LevelUpRewards.Count <= 0) {
                return data;
            }

            for(int i = 0; i < LevelUpRewards.Count; i++) {
                IConsumable c = Consumables.FindItemByKey(LevelUpRewards[i].Key);
                if(c == null) {
                    continue;
                }

                ProductDrop pd = new ProductDrop();
                pd.Key = LevelUpRewards[i].Key;
                pd.Quantity = LevelUpRewards[i].GetValue();
                pd.Type = (int)c.ConsumableType();
                data.Add(pd);
            }

            return data;
        }
    }
}
