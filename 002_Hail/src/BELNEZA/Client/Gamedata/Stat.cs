/*
 * Describes stat records and turns their paired fields into StatInfo values. For a StatDataType,
 * GetInfo uses reflection to read the fields named after the enum value plus "Base" and "Max",
 * then caches the result per record. GetStatInfoList collects one StatInfo for each enum name.
 * Growth passes Base, Max, level and an optional rarity to the growth methods in GameplayUtility.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;
using BELNEZA.Keystone;

namespace BELNEZA.Client.Gamedata
{
    public class StatWrapper : BaseGameData<StatData, string>
    {

    }

    public class StatData
    {
        /// <summary>
        /// Each StatData keeps its own caches, and entries are never removed once added.
        /// </summary>
        private Dictionary<StatDataType, StatInfo> _typeCache = new Dictionary<StatDataType, StatInfo>();
        private List<StatInfo> _typeListCache = new List<StatInfo>();

        [JsonProperty("id")]
        public string ID;

        [JsonProperty("init_base"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt InitiativeBase;

        [JsonProperty("init_max"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt InitiativeMax;

        [JsonProperty("hp_base"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt HealthBase;

        [JsonProperty("hp_max"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt HealthMax;

        [JsonProperty("str_base"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt StrengthBase;

        [JsonProperty("str_max"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt StrengthMax;

        [JsonProperty("def_base"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt DefenseBase;

        [JsonProperty("def_max"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt DefenseMax;

        [JsonProperty("eva_base"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt EvasionBase;

        [JsonProperty("eva_max"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt EvasionMax;

        [JsonProperty("crit_base"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt LuckBase;

        [JsonProperty("crit_max"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt LuckMax;

        [JsonProperty("offset"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt Offset;

        /// <summary>
        /// Builds or reuses the cached StatInfo for type, then applies its Growth.
        /// </summary>
        public int Growth(StatDataType type, int level, int rarity = -1)
        {
            return GetInfo(type).Growth(level, rarity);
        }

        public StatInfo GetInfo(StatDataType type)
        {
            if(!_typeCache.ContainsKey(type))
            {
                // type.ToString() must match a field prefix; an enum value named Health would read
                // HealthBase and HealthMax. A missing field yields 0 for that part.
                _typeCache.Add(type, StatInfo.ValueOf(this, type.ToString()));
            }

            return _typeCache[type];
        }

        public List<StatInfo> GetStatInfoList()
        {
            // A non-empty list is returned as the same instance each time, so a caller that
            // modifies it changes the cache.
            if(_typeListCache.Count > 0)
            {
                return _typeListCache;
            }

            var keys = Enum.GetNames(typeof(StatDataType));
            for(int i = 0; i < keys.Length; i++)
            {
                var type = (StatDataType)Enum.Parse(typeof(StatDataType), keys[i]);
                _typeListCache.Add(GetInfo(type));
            }

            return _typeListCache;
        }
    }

    public class StatInfo
    {
        public string Description;
        public string ID;
        public int Base;
        public int Max;

        public StatInfo()
        {

        }

        /// <summary>
        /// Copies all four fields, so later changes to the copy leave the source unchanged.
        /// </summary>
        public StatInfo(StatInfo stat)
        {
            ID = stat.ID;
            Description = stat.Description;
            Base = stat.Base;
            Max = stat.Max;
        }

        /// <summary>
        /// Growth calculation for card instances.
        /// </summary>
        public int Growth(int level, int rarity = -1)
        {
            // -1 selects CalculateCharacterStatGrowth; any other rarity goes to
            // CalculateCompanionStatGrowth together with level.
            if(rarity == -1)
            {
                return OZ.GameplayUtility.CalculateCharacterStatGrowth(Base, Max, level);
            }

            return OZ.GameplayUtility.CalculateCompanionStatGrowth(Base, Max, rarity, level);
        }

        public static StatInfo ValueOf(StatData data, string key)
        {
            var statInfo = new StatInfo()
            {
                ID = key,
                Description = key,
                Base = GetValue(data, key + "Base"),
                Max = GetValue(data, key + "Max")
            };

            return statInfo;
        }

        private static int GetValue(StatData data, string property)
        {
            // GetField finds only public fields, which the SafeInt fields above are. A name with
            // no field returns 0, and a field of another type would throw at the SafeInt cast.
            FieldInfo varField = data.GetType().GetField(property);
            if (varField != null)
            {
                return ((SafeInt) varField.GetValue(data)).GetValue();
            }

            return 0;
        }
    }
}
