/*
 * Describes the JSON shape of server responses: BaseResponseWrapper maps common keys such as user,
 * inventory, error and timing, and ResponseWrapper<T> adds a typed result. ResponseGameData holds
 * version, hash and url fields.
 */
using System.Collections.Generic;
using BestHTTP;
using Newtonsoft.Json;
using BELNEZA.Client.Model;

namespace BELNEZA.Client
{
    public class BaseResponseWrapper
    {
        public User user;
        public UserStat stat;

        [JsonProperty("inventory")]
		public Inventory Inventory;

		[JsonProperty("deck")]
        public Deck Deck;

        [JsonProperty("cards")]
        public Card Card;

        public Dictionary<string, string > headers;

        public ResponseGameData gamedata;

        [JsonProperty("ts")]
        public double TS;

        public ResponseError error;

        [JsonProperty("res_id")]
        public string ResponseId;

        /// <summary>
        /// Kept out of the JSON; RequestBuilder fills httpResponse in raw mode and sets
        /// OriginalRequest before delivery.
        /// </summary>
        [JsonIgnore]
        public HTTPResponse httpResponse;

        [JsonIgnore]
        public RequestBuilder OriginalRequest;

        [JsonProperty("p_ms")]
        public float ProcessingTimeMS;
    }
    
    public class ResponseGameData
    {
        public string version;
        public string hash;
        public string url;
    }

    public class ResponseWrapper<T> : BaseResponseWrapper
    {
        public T result;
    }
}
