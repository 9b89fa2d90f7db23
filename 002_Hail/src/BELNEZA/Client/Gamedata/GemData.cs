/*
 * Defines gems as consumable items. Each JSON row carries stat bonuses, level and upgrade
 * requirements, and socket, removal and sell costs, with the numbers read through
 * SafeIntJsonConverter. GemData implements IConsumable so that gems can be handled alongside other
 * consumables by type, ID, icon path, quantity and localized text. GetStatsText turns the non-zero
 * stat bonuses into a display string.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using BELNEZA.Keystone;

namespace BELNEZA.Client.Gamedata {

    public class GemWrapper : BaseGameData<GemData, string> {

    }


    /// <summary>
    /// Holds info about a gem.
    /// </summary>
    public class GemData : IConsumable {

        [JsonProperty("id")]
        public string ID;

        [JsonProperty("fid")]
        public string FriendlyName;

        [JsonProperty("did")]
        public string Description;

        [JsonProperty("type")]
        public string Type;

        [JsonProperty("tier")]
        [JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt Tier;

        [JsonProperty("hp")]
        [JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt Health;

        [JsonProperty("str")]
        [JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt Strength;

        [JsonProperty("def")]
        [JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt Defense;

        [JsonProperty("eva")]
        [JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt Evasion;

        [JsonProperty("luk")]
        [JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt Luck;

        [JsonProperty("init")]
        [JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt Initiative;

        [JsonProperty("req_level")]
        [JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt RequiredLevel;

        [JsonProperty("upcost")]
        [JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt Upcost;

        [JsonProperty("req_items")]
        public List<GamedataKeyValueStringInteger> RequiredItems;

        [JsonProperty("sell_value")]
        [JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt SellValue;

        [JsonProperty("socket_cost")]
        [JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt SocketCost;

        [JsonProperty("remove_cost")]
        [JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt RemoveCost;

        /// <summary>
        /// Backs GetQuantity. It starts at 1, and no method here changes it.
        /// </summary>
        public int _quantity = 1;

        #region IConsumable
        public string GetID() {
            return ID;
        }

        /// <summary>
        /// Always reports Gem. ProductDrop builders elsewhere in this code store this value, cast
        /// to int, as the drop type.
        /// </summary>
        public Consumables.Types ConsumableType() {
            return Consumables.Types.Gem;
        }

        /// <summary>
        /// Returns 2 to the power of Tier - 1, computed in float and then truncated. Example: Tier
        /// 1 gives 1 and Tier 3 gives 4; Tier 0 gives 0.5, which truncates to 0.
        /// </summary>
        public int GetCommonGemQuantity() {
            float n = (int)Tier - 1;
            return (int)Mathf.Pow(2, n);
        }

        /// <summary>
        /// Builds a resource path from ID. Nothing here checks that the path exists.
        /// </summary>
        public string GetIcon() {
            return "UI/CommonIcons/Gems/icon_" + ID;
        }

        public int GetQuantity() {
            return _quantity;
        }

        public string GetLocalizedName() {
            return LocalizationManager.Instance.Localize(FriendlyName);
        }

        public string GetLocalizedDescription() {
            return LocalizationManager.Instance.Localize(Description);
        }

        /// <summary>
        /// Converts the SafeInt SellValue to a plain int for the IConsumable interface.
        /// </summary>
        public int GetSellValue() {
            return (int)SellValue;
        }
        #endregion

        /// <summary>
        /// Appends one "Label: value" line, each ending in a newline, for every stat that is not
        /// zero, in a fixed order. A gem with no stats gives an empty string. Example: a gem with
        /// only Health and Luck set gives two lines, Health first and then Crit Rate.
        /// </summary>
        public string GetStatsText() {
            string statsText = string.Empty;
            // Each stat is compared against a SafeInt zero, so SafeInt's equality operator decides
            // which stats are left out.
            if(Health != (SafeInt)0) {
                statsText += "Health: " + Health.ToString() + "\n";
            }
            if(Strength != (SafeInt)0) {
                statsText += "Strength: " + Strength.ToString() + "\n";
            }
            if(Defense != (SafeInt)0) {
                statsText += "Defense: " + Defense.ToString() + "\n";
            }
            if(Evasion != (SafeInt)0) {
                statsText += "Evasion: " + Evasion.ToString() + "\n";
            }
            if(Luck != (SafeInt)0) {
                // Luck is shown under the label Crit Rate.
                statsText += "Crit Rate: " + Luck.ToString() + "\n";
            }
            if(Initiative != (SafeInt)0) {
                statsText += "Initiative: " + Initiative.ToString() + "\n";
            }

            return statsText;
        }

    }
}
