/*
 * Builds per-level guild perk entries from the gamedata guild-perk rows and formats them as
 * localized text. LoadPerks runs lazily on the first query. It walks the rows in order and keeps a
 * perk value only where it rose over the previous row, so each level records what it adds, not its
 * running totals. Results are cached both as an ordered list and in a map by level.
 * GetUserCardDiscount walks that map downward to find the discount in effect. The GuildPerks
 * description properties turn fractional values into percentages through the localization service
 * from ServiceLocator.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Hail.Frontend.Party;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone.Services;
using BELNEZA.Keystone.Util;

namespace Hail
{
    public class PerksManager
    {
        /// <summary>
        /// One level's gains over the level before it; a zero or empty field means that perk did
        /// not rise at this level.
        /// </summary>
        public class GuildPerks {
            public int Level;
            public float XPIncrease;
            public float SCIncrease;
            public List<GamedataKeyValueStringFloat> QuestItemsIncrease;
            public int FreeChestQty;
            public float CardDiscount;

            public string XPIncreaseDescription {
                get {
                    // Fractions are shown as percentages, e.g. an XPIncrease of 0.05 is formatted
                    // as 5.
                    return string.Format(LocalizationProvider.Localize("ID_GUILD_PERK_DONATION_XP"), XPIncrease * 100);
                }
            }
            public string SCIncreaseDescription {
                get {
                    return string.Format(LocalizationProvider.Localize("ID_GUILD_PERK_DONATION_SC"), SCIncrease * 100);
                }
            }
            public string QuestItemsIncreaseDescription {
                get {
                    // Builds one localized phrase per item, joined with ", ". An item with no
                    // matching consumable is shown by its raw key.
                    StringBuilder sb = new StringBuilder();
                    for( int i = 0; i < QuestItemsIncrease.Count; i++) {
                        GamedataKeyValueStringFloat itemInfo = QuestItemsIncrease[i];
                        BELNEZA.Client.Gamedata.IConsumable itemData = BELNEZA.Client.Consumables.FindItemByKey(itemInfo.Key);
                        String itemName = itemData == null ? itemInfo.Key : itemData.GetLocalizedName();
                        if (i != 0) {
                            sb.Append(", ");
                        }
                        sb.Append(string.Format(string.Format(LocalizationProvider.Localize("ID_GUILD_PERK_INCREASED"), itemName, itemInfo.GetValue()*100), new object[0]));
                    }
                    return sb.ToString();
                }
            }
            public string FreeChestQtyDescription {
                get {
                     return string.Format(LocalizationProvider.Localize("ID_GUILD_PERK_FREE_CHEST_SLOTS"), FreeChestQty);
                }
            }
            public string CardDiscountDescription {
                get {
                    return string.Format(LocalizationProvider.Localize("ID_GUILD_PERK_SHOP_DISCOUNT"), CardDiscount * 100);
                }
            }

            /// <summary>
            /// Only perks that rose at this level are listed, in a fixed order; a level that adds
            /// nothing gives an empty list.
            /// </summary>
            public List<string> GetDescriptions() {
                List<string> descriptions = new List<string>();
                if (XPIncrease != 0) {
                    descriptions.Add(XPIncreaseDescription);
                }
                if (SCIncrease != 0) {
                    descriptions.Add(SCIncreaseDescription);
                }
                if (QuestItemsIncrease != null && QuestItemsIncrease.Count > 0) {
                    descriptions.Add(QuestItemsIncreaseDescription);
                }
                if (FreeChestQty > 0) {
                    descriptions.Add(FreeChestQtyDescription);
                }
                if (CardDiscount > 0) {
                    descriptions.Add(CardDiscountDescription);
                }

                return descriptions;
            }

            private ILocalizationProvider LocalizationProvider {
                get {
                    return ServiceLocator.Get<ILocalizationProvider>();
                }
            }
        }

        private IGamedataProvider _gamedataProvider;
        /// <summary>
        /// Filled once by LoadPerks in gamedata row order; an empty list is what triggers loading.
        /// </summary>
        private List<GuildPerks> _cachedPerks = new List<GuildPerks>();
        /// <summary>
        /// The same GuildPerks objects as _cachedPerks, keyed by Level.
        /// </summary>
        private Dictionary<int, GuildPerks> _perksIndexPerLevel = new Dictionary<int, GuildPerks>();
        public List<GamedataKeyValueStringFloat> DEFAULT_QUEST_ITEM_INC = new List<GamedataKeyValueStringFloat>();
        public const int DEFAULT_EXP_INCREASE = 0;
        public const int DEFAULT_SC_INCREASE = 0;
        public const int DEFAULT_FREE_CHEST_COUNT = 2;
        public const int DEFAULT_CARD_DISCOUNT = 0;

        public PerksManager(IGamedataProvider gamedataProvider)
        {
            _gamedataProvider = gamedataProvider;
        }

        public List<GuildPerks> GetAllGuildPerks() {
            // If gamedata has no guild-perk rows, the list stays empty and loading is tried again
            // on every call.
            if (_cachedPerks.Count == 0) {
                LoadPerks();
            }
            return _cachedPerks;
        }

        public GuildPerks GetPerksForLevel(int level) {
            if (_cachedPerks.Count == 0) {
                LoadPerks();
            }
            // Returns null for a level that has no gamedata row.
            if (!_perksIndexPerLevel.ContainsKey(level)) {
                return null;
            }
            return _perksIndexPerLevel[level];
        }

        public float GetUserCardDiscount(int guildLevel) {
            // Level 0 returns the default of 0 without touching gamedata.
            if (guildLevel == 0) {
                return DEFAULT_CARD_DISCOUNT;
            }

            // Since levels store only increases, an unchanged discount is stored as 0. The walk
            // down finds the level where it was last raised: with rows 0.1, 0.1, 0.2 for levels 1
            // to 3, the stored values are 0.1, 0, 0.2, and guild level 2 resolves through level 1
            // to 0.1.
            for (int level = guildLevel; level >= 0; level--) {
                GuildPerks perk = GetPerksForLevel(level);
                if (perk != null && perk.CardDiscount > 0) {
                    return perk.CardDiscount;
                }
            }

            return DEFAULT_CARD_DISCOUNT;
        }

        private void LoadPerks() {
            float prevXPInc = DEFAULT_EXP_INCREASE;
            float prevSCInc = DEFAULT_SC_INCREASE;
            // Free chests start from a baseline of 2: a first row with 2 stores 0, while a row
            // with 3 stores 3, the full count rather than the difference.
            int prevFreeChest = DEFAULT_FREE_CHEST_COUNT;
            float prevCardDicount = DEFAULT_CARD_DISCOUNT;
            Dictionary<String, float> prevItemsIndex = new Dictionary<string, float>();
            for (int i = 0; i < _gamedataProvider.Gamedata.GuildPerks.Items.Count; i++) {
                GuildPerksData data = _gamedataProvider.Gamedata.GuildPerks.Items[i];
                GuildPerks perk = new GuildPerks();
                perk.Level = data.Level;
                // Only rises are kept, e.g. ExpIncrease rows 0.05, 0.05, 0.1 store 0.05, 0, 0.1.
                if (data.ExpIncrease > prevXPInc) {
                    perk.XPIncrease = data.ExpIncrease;
                }
                if (data.SCIncrease > prevSCInc) {
                    perk.SCIncrease = data.SCIncrease;
                }
                perk.QuestItemsIncrease = GetQuestItemsIncreased(ref prevItemsIndex, data.questItemsIncrease);
                if (data.FreeChestQty > prevFreeChest) {
                    perk.FreeChestQty = data.FreeChestQty;
                }
                if (data.CardDiscount > prevCardDicount) {
                    perk.CardDiscount = data.CardDiscount;
                }
                _cachedPerks.Add(perk);
                // Dictionary.Add throws if two rows share a Level.
                _perksIndexPerLevel.Add(perk.Level, perk);
                // The baselines come from the raw row values, not the stored perk values, so each
                // comparison is against the row just before it.
                prevXPInc = data.ExpIncrease;
                prevSCInc = data.SCIncrease;
                prevFreeChest = data.FreeChestQty;
                prevCardDicount = data.CardDiscount;
            }
        }

        /// <summary>
        /// Returns the items of the current row that are new or have a higher value than in the
        /// previous row. It then replaces the caller's index with the current row's values, which
        /// is why the index is passed by ref. Duplicate keys within one row make cIndex.Add throw.
        /// </summary>
        private List<GamedataKeyValueStringFloat> GetQuestItemsIncreased(ref Dictionary<String, float> prevItemsIndex, List<GamedataKeyValueStringFloat> currentItems) {
            Dictionary<String, float> cIndex = new Dictionary<string, float>();
            List<GamedataKeyValueStringFloat> diff = new List<GamedataKeyValueStringFloat>();

            for (int i = 0; i < currentItems.Count; i++) {
                cIndex.Add(currentItems[i].Key, currentItems[i].GetValue());
                if (!prevItemsIndex.ContainsKey(currentItems[i].Key) || (prevItemsIndex.ContainsKey(currentItems[i].Key) && prevItemsIndex[currentItems[i].Key] < currentItems[i].GetValue())) {
                    diff.Add(currentItems[i]);
                }
            }
            prevItemsIndex = cIndex;

            return diff;
        }
    }
}
