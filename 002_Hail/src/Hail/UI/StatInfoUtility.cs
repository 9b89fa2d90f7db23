/*
 * Builds the list of stats a card shows at a level. It takes the card's first unit, creates agents
 * from the unit's stats at that level and at the next, and reads each listed stat id from both.
 * The wrappers it returns give display strings, localization keys and the gain to the next level.
 */
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Keystone.Services;
using BELNEZA.Simulation;

namespace Hail.UI
{
	/// <summary>
	/// A card's shown stats at a level, read from its first unit's stats grown to that level.
	/// </summary>
	public static class StatInfoUtility
	{
		public enum StatsDisplayType
		{
			ALL
		}

		public interface IStatInfo
		{
			string GetIconPath();
			string GetLocalizedName();
			int GetIntValue();
			int GetIntNextValue();
			int GetSecondaryIntValue();
			int GetSecondaryIntNextValue();
			string GetStringValue();
			string GetParsedName();
			string GetParsedValue();
			string GetParsedDeltaValue();
		}

		private class StatInfo : IStatInfo
		{
			public string Id;
			public int Value;
			public int NextValue;

			/// <summary>
			/// Icon path and key both come from the id: "hp" gives "Hail/CommonIcons/stat_hp" and
			/// "ID_STAT_HP".
			/// </summary>
			public string GetIconPath() { return "Hail/CommonIcons/stat_" + Id; }
			public string GetLocalizedName() { return ServiceLocator.Get<ILocalizationProvider>().Localize(GetParsedName()); }
			public int GetIntValue() { return Value; }
			public int GetIntNextValue() { return NextValue; }
			public int GetSecondaryIntValue() { return 0; }
			public int GetSecondaryIntNextValue() { return 0; }
			public string GetStringValue() { return Value.ToString(); }
			public string GetParsedName() { return "ID_STAT_" + Id.ToUpper(); }
			public string GetParsedValue() { return Value.ToString(); }
			/// <summary>
			/// Only a gain is shown: Value 120 and NextValue 135 give "+15", while an equal or
			/// lower next value gives an empty string.
			/// </summary>
			public string GetParsedDeltaValue() { return NextValue > Value ? "+" + (NextValue - Value) : string.Empty; }
		}

		/// <summary>
		/// The popup's stats (or, when popup is false, the card's plain list).
		/// </summary>
		public static List<IStatInfo> GetStatsForCard(CardModel model, int level, bool popup)
		{
			// The popup list is used only when popup is true and the card has one; otherwise the
			// plain list is used.
			return GetStats(model, level, popup && model.StatsToShowPopup != null ? model.StatsToShowPopup : model.StatsToShow);
		}

		public static List<IStatInfo> GetStatsForCardPreviewTooltip(CardModel model, int level)
		{
			return GetStats(model, level, model.StatsToShowPreview ?? model.StatsToShow);
		}

		private static List<IStatInfo> GetStats(CardModel model, int level, List<string> ids)
		{
			List<IStatInfo> stats = new List<IStatInfo>();
			// Any missing piece gives an empty list rather than an error.
			if (model == null || ids == null || model.Unit == null || model.Unit.Count == 0) return stats;
			UnitModel unit = GamedataManager.Instance.Gamedata.Units.GetUnitModelByID(model.Unit[0]);
			if (unit == null) return stats;
			AgentData now = AgentData.CreateAgent(model.ID, level, unit.StatsJSON);
			AgentData next = AgentData.CreateAgent(model.ID, level + 1, unit.StatsJSON);
			if (now == null) return stats;
			foreach (string id in ids)
			{
				int value = AgentUtility.GetAgentAttributeByID(id, now);
				// When there is no agent for the next level, NextValue equals the current value,
				// so no gain is shown.
				stats.Add(new StatInfo { Id = id, Value = value, NextValue = next != null ? AgentUtility.GetAgentAttributeByID(id, next) : value });
			}
			return stats;
		}
	}
}
