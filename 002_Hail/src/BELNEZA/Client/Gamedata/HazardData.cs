/*
 * Declares the JSON shape of hazard rows: display name, icon, family, HUD display, a HazardTypes
 * value from OZ.GameplayCommon, target ID, modifier value, trigger count and tag filter.
 */
using Newtonsoft.Json;
using OZ.GameplayCommon;

namespace BELNEZA.Client.Gamedata {
    public class HazardWrapper : BaseGameData<HazardData, string>
    {
        public void Foo(){}
    }

    public class HazardData
    {
        [JsonProperty("id")]
        public string ID;

        [JsonProperty("fid")]
        public string FriendlyName;

        [JsonProperty("icon")]
        public string Icon;

        [JsonProperty("family")]
        public string Family;

        [JsonProperty("hpbar")]
        public string HUDDisplay;

        /// <summary>
        /// Newtonsoft's default enum handling converts the JSON value into HazardTypes.
        /// </summary>
        [JsonProperty("htype")]
        public OZ.GameplayCommon.HazardTypes HazardType;

        [JsonProperty("tid")]
        public string TargetID;

        [JsonProperty("mod")]
        public int ModValue;

        [JsonProperty("dur")]
        public int TriggerCount;

        [JsonProperty("tfilter")]
        public string TagFilter;

    }
}
