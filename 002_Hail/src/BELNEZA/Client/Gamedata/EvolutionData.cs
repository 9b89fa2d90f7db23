/*
 * Describes evolution stages that chain through NextEvoId, each carrying level requirements,
 * unlocked gem slots and item costs. Next-stage lookups go through the global Evolution table on
 * GamedataManager, not through the wrapper this row came from, so that table must be loaded before
 * they are called.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using BELNEZA.Keystone;

namespace BELNEZA.Client.Gamedata {
    public class EvolutionWrapper : BaseGameData<EvolutionData, string>
    {
    }

    public class EvolutionData
    {
        [JsonProperty("id")]
        public string ID;

        [JsonProperty("stat")]
        public string Stat;

        [JsonProperty("skin")]
        public string Skin;

        [JsonProperty("level")]
        [JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt Level;

        [JsonProperty("level_req")]
        [JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt LevelRequired;

        [JsonProperty("next_id")]
        public string NextEvoId;

        [JsonProperty("gem_slots_unlocked")]
        [JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt GemSlotsUnlocked;

        [JsonProperty("chr_req_items")]
        public List<GamedataKeyValueStringInteger> CharacterRequiredItems;

        [JsonProperty("abil_req_items")]
        public List<GamedataKeyValueStringInteger> AbilityRequiredItems;

        /// <summary>
        /// Reads the required items from the next stage's row, not from this one. Returns null when
        /// NextEvoId names no row.
        /// </summary>
        public List<GamedataKeyValueStringInteger> GetNextEvoCharacterRequiredItems()
        {
            EvolutionData data = GetNextEvoDataInternal();
            if (data == null) {
                return null;
            }

            return data.CharacterRequiredItems;
        }

		public EvolutionData GetNextEvoData()
		{
			return GetNextEvoDataInternal ();
		}


        /// <summary>
        /// Both public next-stage methods share this single lookup. It yields null when NextEvoId
        /// matches no row in the Evolution table.
        /// </summary>
        private EvolutionData GetNextEvoDataInternal() {
            EvolutionData data = GamedataManager.Instance.Gamedata.Evolution.FindByPK(NextEvoId);
            if(data == null) {
                return null;
            }

            return data;
        }
    }
}
