/*
 * Describes one card as Newtonsoft.Json reads it from short keys, with SafeInt fields passing
 * through SafeIntJsonConverter. Roles, actions and card type arrive as strings and are turned into
 * enum integers by the AIRoles, AIActions and CardType getters, which AIBot reads when choosing
 * and placing cards.
 */
using static GameplayCommon;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using BELNEZA.Keystone;

namespace BELNEZA.Simulation
{
    public class AICardModel
    {
        [JsonProperty("id")]
        public string ID;

        [JsonProperty("c")]
        [JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt Cost;

        [JsonProperty("r")]
        [JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt Rarity;

        [JsonProperty("un")]
        public List<string> Unit;

        [JsonProperty("ct")]
        public List<int> SummonCount;

        [JsonProperty("of")]
        public List<int> LevelOffset;

        [JsonProperty("airoles")]
        public List<string> _aiRoles;

        [JsonProperty("aiact")]
        public List<string> _aiActions;

        [JsonProperty("lo")]
        public string Layout;

        [JsonProperty("fs")]
        public bool FreeSpawn;

        [JsonProperty("st")]
        [JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt SpawnInterval;

        [JsonProperty("at")]
        [JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt ActInterval;

        [JsonProperty("cd")]
        [JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt Cooldown;

        [JsonProperty("u")]
        [JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt ArenaUnlock;
        
        [JsonProperty("grow")]
        public string GrowthFormula;

        [JsonProperty("sa")]
        public string SpawnAt;
        
        [JsonProperty("t")]
        public string _cardType;

        /// <summary>
        /// Each access parses every string with Enum.Parse into a fresh list, so a name missing
        /// from BotAIRoles throws and callers in loops repeat the work.
        /// </summary>
        [JsonIgnore]
        public List<int> AIRoles
        {
            get
            {
                List<int> result = new List<int>();
                foreach (string a in _aiRoles)
                {
                    result.Add((int)Enum.Parse(typeof(BotAIRoles), a));
                }
                return result;
            }
        }

        /// <summary>
        /// Values come from BotAIActions, and AIBot casts them to its own BotActions, so both
        /// orders must agree.
        /// </summary>
        [JsonIgnore]
        public List<int> AIActions
        {
            get
            {
                List<int> result = new List<int>();
                foreach (string a in _aiActions)
                {
                    result.Add((int)Enum.Parse(typeof(BotAIActions), a));
                }
                return result;
            }
        }

        /// <summary>
        /// Parsed from _cardType with CardTypes on every read rather than cached.
        /// </summary>
        public int CardType
        {
            get
            {
                return (int)Enum.Parse(typeof(CardTypes), _cardType);
            }
        }
    }
}
