/*
 * Exposes the constants table as typed lookups. Every value is stored as text and parsed again on
 * each request. Numbers are parsed with the invariant culture, so the result does not depend on
 * the device's locale. GetConstantByID is the one raw read. The typed getters build on it, and
 * each named getter fixes a key and a default for one setting.
 */
using System.Globalization;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
	/// <summary>
	/// Named settings, each value kept as text. The getters give the default when a row is absent
	/// or its text does not parse.
	/// </summary>
	public class ConstantsWrapper : BaseGameData<ConstantData, string>
	{
		public string GetConstantByID(string id)
		{
			ConstantData data = FindByPK(id);
			// Null both for a missing row and for a row whose value is null, so callers cannot
			// tell the two apart.
			return data == null ? null : data.Value;
		}

		public string GetStringConstant(string id, string defaultValue = "")
		{
			// Only a missing row or a null value takes the default; any stored text is returned
			// unchanged.
			return GetConstantByID(id) ?? defaultValue;
		}

		public int GetIntConstant(string id, int defaultValue = 0)
		{
			int value;
			// NumberStyles.Integer allows surrounding whitespace and a leading sign, but no
			// decimals or thousands separators. So "1.5" or "1,000" give the default.
			return int.TryParse(GetConstantByID(id), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		/// <summary>
		/// The same as GetIntConstant with a default of 0.
		/// </summary>
		public int GetConstantIntByID(string id)
		{
			return GetIntConstant(id);
		}

		public float GetFloatConstant(string id, float defaultValue = 0f)
		{
			float value;
			// NumberStyles.Float accepts a decimal point, a sign and an exponent, but not
			// thousands separators. For example, "24.5" parses, while "1,000" gives the default.
			return float.TryParse(GetConstantByID(id), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		public bool GetBoolConstant(string id, bool defaultValue = false)
		{
			bool value;
			// bool.TryParse accepts "true" or "false" in any letter case, with surrounding
			// whitespace. "1" or "yes" give the default.
			return bool.TryParse(GetConstantByID(id), out value) ? value : defaultValue;
		}

		public float GetHeartbeatTimeout()
		{
			return GetFloatConstant("heartbeat_timeout_seconds", 30f);
		}

		public int GetPVPFriendlyBattleTimeout()
		{
			return GetIntConstant("pvp_friendly_battle_timeout_seconds", 60);
		}

		public float GetEnergyRecoverMinutes()
		{
			return GetFloatConstant("energy_recover_minutes", 10f);
		}

		/// <summary>
		/// How many copies of a card beyond its max level the player may hold, e.g. the row
		/// "card_overdraft_limit_rare" for Rare.
		/// </summary>
		public int GetCardOverdraftLimitForRarity(GameplayCommon.RarityTypes rarity)
		{
			// The rarity name is lowered with the invariant culture, so the key does not vary with
			// the device language. With no row the limit is 0.
			return GetIntConstant("card_overdraft_limit_" + rarity.ToString().ToLowerInvariant());
		}

		public bool IsRMAEnabled()
		{
			return GetBoolConstant("rma_enabled");
		}

		public float GetRMATimerAmount()
		{
			return GetFloatConstant("rma_timer_hours", 24f);
		}

		public string GetNormalBattleLoadingTooltip()
		{
			return GetStringConstant("battle_loading_tooltip_id_prefix");
		}

		public int GetMaxChatMessageLength()
		{
			return GetIntConstant("chat_message_max_length", 256);
		}

		public int GetGuildNameMaxLength()
		{
			return GetIntConstant("guild_name_max_length", 20);
		}

		public int GetGuildDescriptionLength()
		{
			return GetIntConstant("guild_description_max_length", 128);
		}

		public string GetCardDonationTimerTokenId()
		{
			return GetStringConstant("card_donation_timer_token_id");
		}
	}

	public class ConstantData
	{
		[JsonProperty("id")]
		public string ID;
		[JsonProperty("value")]
		public string Value;
	}
}
