/*
 * Holds the JSON shapes used around gifts: a keyed item with a count, the result of claiming
 * gifts, the list of pending gifts with news and season info, and a gift message payload. GiftItem
 * implements IConsumable but stores only Key and Quantity. Every other attribute is resolved
 * through Consumables.FindItemByKey on each call, so its name, icon, type and sell value always
 * come from the catalog entry for that key.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone.Services;



namespace BELNEZA.Client.Model
{
    public class GiftItem : IConsumable
    {
        [JsonProperty( "k" )]
        public string Key;
        [JsonProperty( "v" )]
        public int Quantity;

        public string GetID()
        {
            return Key;
        }

        /// <summary>
        /// Requires Key to resolve to a catalog entry, because the lookup result is dereferenced
        /// without a check; the same holds for every getter below except GetID and GetQuantity.
        /// </summary>
        public Consumables.Types ConsumableType()
        {
            return Consumables.FindItemByKey( Key ).ConsumableType();
        }

        public string GetIcon()
        {
            return Consumables.FindItemByKey( Key ).GetIcon();
        }

        public int GetQuantity()
        {
            return Quantity;
        }

        public string GetLocalizedName()
        {
            return Consumables.FindItemByKey( Key ).GetLocalizedName();
        }

        public string GetLocalizedDescription()
        {
            return Consumables.FindItemByKey( Key ).GetLocalizedDescription();
        }

        /// <summary>
        /// Sell value comes from the catalog entry, whereas ProductDrop.GetSellValue always returns
        /// 0.
        /// </summary>
        public int GetSellValue()
        {
            return Consumables.FindItemByKey( Key ).GetSellValue();
        }
    }

    public class ClaimGiftResponse
    {
        /// <summary>
        /// The uids of the claimed gifts arrive under "gift_uid", together with the drops those
        /// claims granted.
        /// </summary>
        [JsonProperty("gift_uid")]
        public List<string> giftsClaimed;

        [JsonProperty("drops")]
        public List<ProductDrop> drops;
    }

    public class GetGiftsResponse
    {
        [JsonProperty( "gifts")]
        public List<Gift> Gifts;

        [JsonProperty( "news" )]
        public List<NewsData> NewsData;

        [JsonProperty( "pvp_info_result" )]
        public BELNEZA.Client.Service.PVPSeasonInfo SeasonInfo;
    }

    /// <summary>
    /// Flat payload decoded from a gift message; any field absent from the JSON is left at its
    /// default, so ints stay 0 and strings and the list stay null.
    /// </summary>
    public class GiftMessagePayload
    {
        [JsonProperty("user_rank")]
        public int UserRank;

        [JsonProperty("guild_rank")]
        public int GuildRank;

        [JsonProperty("season")]
        public int PvpSeason;

        [JsonProperty("trophies")]
        public int SeasonTrophies;

        [JsonProperty("h_trophies")]
        public int HighestTrophies;

        [JsonProperty("product_id")]
        public string ProductId;

        [JsonProperty("msg_args")]
        public List<string> MsgArgs;

        [JsonProperty("guild_id")]
        public string GuildId;

        [JsonProperty("guild_name")]
        public string GuildName;

        [JsonProperty("guild_icon")]
        public string GuildIcon;
    }

}
