/*
 * Holds one property record read from JSON gamedata. Each JsonProperty attribute maps a short key
 * such as "base_pow" onto a member, and the integer values are read into SafeInt through
 * SafeIntJsonConverter. Every member except ID has a private setter, so Newtonsoft.Json can fill
 * it but other code can only read it. GetFamilyData links the record to its family by looking
 * Family up in the shared Families table on GamedataManager.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using OZ.GameplayCommon;
using BELNEZA.Keystone;

namespace BELNEZA.Client.Gamedata
{
    public class PropertyData
    {
        /// <summary>
        /// ID is a public field, unlike the other members, so any code can reassign it after
        /// loading.
        /// </summary>
        [JsonProperty("id")]
        public string ID;

        [JsonProperty("fam")]
        public string Family { get; private set; }

        [JsonProperty("mtyp")]
        public ModTypes ModType { get; private set; }

        [JsonProperty("ptyp")]
        public PropertyTypes PropertyType { get; private set; }

        [JsonProperty("tid")]
        public string TID { get; private set; }

        [JsonProperty("base_pow"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt BasePower { get; private set; }

        [JsonProperty("max_pow"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt MaxPower { get; private set; }

        [JsonProperty("hitval"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt HitValue { get; private set; }

        [JsonProperty("attribute")]
        public string Attribute { get; private set; }

        [JsonProperty("att_bas"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt AttributeBase { get; private set; }

        [JsonProperty("att_mult"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt AttributeMod { get; private set; }

        [JsonProperty("att_src")]
        public string AttributeSource { get; private set; }

        [JsonProperty("dur"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt Duration { get; private set; }

        [JsonProperty("stack"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt Stack { get; private set; }

        [JsonProperty("hitchance"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt Chance { get; private set; }

        [JsonProperty("crit_rate"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt CritRate { get; private set; }

        [JsonProperty("crit_dmg"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt CritDamage { get; private set; }

        [JsonProperty("precise")]
        public bool PreciseHit { get; private set; }

        [JsonProperty("modable")]
        public bool CanModAttribute { get; private set; }

        [JsonProperty("mid"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt MightID { get; private set; }

        [JsonProperty("mwt"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt MightWeight { get; private set; }

        [JsonProperty("mmod"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt MightMod { get; private set; }
        
        /// <summary>
        /// Returns null straight away when Family is null or empty, so records without a family
        /// never query the table. Otherwise it returns whatever FindByPK gives for that key.
        /// </summary>
        public FamilyData GetFamilyData()
        {
            if (string.IsNullOrEmpty(Family))
            {
                return null;
            }

            return GamedataManager.Instance.Gamedata.Families.FindByPK(Family);
        }
    }
}
