/*
 * Defines the PvP league table and its records. PvpLeaguesDataWrapper scans Items linearly to find
 * a league by Number, by trophy count, or for the current player through ClientManager. It also
 * keeps a lazily built list of level IDs from which a random arena level is drawn. Each
 * PvpLeagueData lazily collects the IDs of cards whose ArenaUnlock equals its Number.
 */
using BELNEZA.Keystone;
using BELNEZA.Keystone.Services;
using UnityEngine;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BELNEZA.Client.Gamedata
{
    public class PvpLeaguesDataWrapper : BaseGameData<PvpLeagueData, string>
    {
        /// <summary>
        /// This cache is filled on first use, and nothing in this class empties it afterwards.
        /// </summary>
        private List<string> _allLevels = new List<string>();

        public List<string> GetAllLevelIDs()
        {
            // An empty cache means it has not been built yet. If no league has a LevelId, the list
            // stays empty and is rescanned on every call.
            if(_allLevels.Count < 1)
            {
                for(int i = 0; i < Items.Count; i++)
                {
                    if(string.IsNullOrEmpty(Items[i].LevelId)) continue;
                    _allLevels.Add(Items[i].LevelId);
                }
            }

            return _allLevels;
        }

        public string GetRandomLevelID()
        {
            if(_allLevels.Count < 1)
            {
                GetAllLevelIDs();
            }

            if(_allLevels.Count > 0)
            {
                // Range with int arguments excludes the upper bound, so with 3 IDs ran is 0, 1 or
                // 2.
                int ran = Random.Range(0, _allLevels.Count);
                return _allLevels[ran];
            }
            return "sc_lvl_arena_merged";
        }

        /// <summary>
        /// Returns the first league whose Number equals the user's League stat. Returns null when
        /// ClientManager has no instance or no league matches.
        /// </summary>
        public PvpLeagueData GetPlayerLeague()
        {
            if(ClientManager.Instance == null)
            {
                return null;
            }

            for (int i = 0; i < Items.Count; i++)
            {
                if(Items[i].Number == ClientManager.Instance.UserStat.League)
                {
                    return Items[i];
                }
            }
            return null;
        }
        /// <summary>
        /// index is compared with Number, not with a position in Items.
        /// </summary>
        public PvpLeagueData GetLeagueByIndex(int index)
        {
            if (Items == null) return null;
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].Number == index)
                {
                    return Items[i];
                }
            }
            return null;
        }
        public string GetNameForLeagueNumber(int index)
        {
            if (Items == null) return string.Empty;
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].Number == index)
                {
                    return Items[i].LocId;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Expects Items sorted by ascending TrophiesForPromo and returns the entry whose threshold
        /// is at or below trophies while the next entry's is above. For example, thresholds 0, 100
        /// and 300 give the second entry for 150 trophies and the last entry for 500. When trophies
        /// is below the first threshold, no pair matches and the last entry is returned.
        /// </summary>
        public PvpLeagueData GetLeagueByTrophies(int trophies)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                if(i == Items.Count -1)
                {
                    //its the last data, return that
                    return Items[Items.Count - 1];
                }
                if(Items[i].TrophiesForPromo <= trophies && Items[i+1].TrophiesForPromo > trophies)
                {
                    return Items[i];
                }
            }
            return Items[Items.Count-1];
        }

        /// <summary>
        /// Returns the largest Number, or 0 when Items is empty or every Number is 0 or less.
        /// </summary>
        public int GetLastLeagueIndex()
        {
            int index = 0;
            for (int i = 0; i < Items.Count; i++)
            {
                if(Items[i].Number > index)
                {
                    index = Items[i].Number;
                }
            }
            return index;
        }
    }

    public class PvpLeagueData
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("loc_id")]
        public string LocId;

        [JsonProperty("lid")]
        public string LevelId;

        [JsonProperty("num")]
        public int Number;

        [JsonProperty("req")]
        public int TrophiesForPromo;

        [JsonProperty("dem")]
        public int TrophiesForDemo;

        [JsonProperty("unl")]
        public List<string> Unlocks;

        [JsonProperty("b_re")]
        public List<int> BattleRewardsAmounts;

        [JsonProperty("don_max")]
        public int GuildMaxDailyDonationsAmount;

        [JsonProperty("g_don")]
        public List<int> GuildDonateAmounts;

        [JsonProperty("g_req")]
        public List<int> GuildRequestAmounts;

        [JsonProperty("g_h")]
        public int GuildRequestHours;

        [JsonProperty("c_reward")]
        public int WinCurrencyReward;

        /// <summary>
        /// Not read from JSON; it is filled by FillCardUnlocks the first time CardUnlocks is read.
        /// </summary>
        [JsonIgnore]
        private List<string> _cardUnlocks = new List<string>();
        [JsonIgnore]
        public List<string> CardUnlocks
        {
            get
            {
                // An empty list triggers a refill on each read, so a league with no unlockable
                // cards rescans the card table every time.
                if (_cardUnlocks == null || _cardUnlocks.Count <= 0)
                {
                    FillCardUnlocks();
                }

                return _cardUnlocks;
            }
        }

        private void FillCardUnlocks()
        {
	        CardWrapper cardData = ServiceLocator.Get<IGamedataProvider>().Gamedata.Cards;
            List<CardModel> cards = cardData.Items;
            foreach (var card in cards)
            {
                // Hidden cards are skipped, and the remaining IDs keep the order of the card
                // table.
                if (card.AvailableDateType == CardModel.AvailableType.Hidden) continue;
                if (card.ArenaUnlock != Number) continue;
                _cardUnlocks.Add(card.ID);
            }
        }
    }
}
