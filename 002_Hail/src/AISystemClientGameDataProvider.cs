/*
 * Implements IGameDataProvider by reading the client's loaded game data through GamedataManager
 * and copying rows into the simulation's AI model types. Mana and timer values come from the
 * running game's battle mode. If there is no running game, or it has no mode data, they come from
 * the regular mode row. Limits such as max mana come from the constants table. Card models and the
 * unit JSON map are built once and kept for the provider's life. Unit models, bot data and
 * programs are built again on every call.
 */
using System.Collections.Generic;
using System.Linq;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Simulation;

/// <summary>
/// The client's game data for the battle simulation, read from GamedataManager's tables: the
/// running game's battle mode (else the regular one) for mana and timers, the bot's pacing, cards,
/// units, layouts, AI programs and constants.
/// </summary>
public class AISystemClientGameDataProvider : IGameDataProvider
{
	/// <summary>
	/// Card id to converted model, filled lazily by GetCardModel and never cleared. Game data that
	/// changes later does not reach cards already asked for.
	/// </summary>
	private readonly Dictionary<string, AICardModel> _cards = new Dictionary<string, AICardModel>();
	/// <summary>
	/// Built on first use from every unit row's StatsJSON, keyed by ID. ToDictionary throws if two
	/// units share an ID.
	/// </summary>
	private Dictionary<string, string> _unitJson;

	private static GamedataWrapper Gamedata
	{
		get { return GamedataManager.Instance.Gamedata; }
	}

	private static BattleModesData Mode
	{
		get { return HailGame.Instance != null && HailGame.Instance.BattleModeData != null ? HailGame.Instance.BattleModeData : Gamedata.BattleModes.FindByPK(DataBattleMode.REGULAR); }
	}

	public int GetInitialManaForPlayer() { return Mode.InitialMana; }
	public int GetManaInterval() { return Mode.ManaInterval; }
	/// <summary>
	/// GetConstantIntByID falls back to GetIntConstant's default, so a missing or unparseable
	/// max_mana reads as 0.
	/// </summary>
	public int GetMaxMana() { return Gamedata.Constants.GetConstantIntByID("max_mana"); }
	public int GetUseCardCooldown() { return Gamedata.Constants.GetConstantIntByID("use_card_cooldown_ms"); }
	public int GetEscalationMultiplier() { return Mode.EscalationInterval; }
	public int GetRegularTimer() { return Mode.RegularTimer; }
	public int GetEscalationTimer() { return Mode.EscalationTimer; }
	public int GetOvertimeLength() { return Mode.OvertimeLength; }

	public Dictionary<string, string> GetUnitJSONDictionary()
	{
		if (_unitJson == null)
		{
			_unitJson = Gamedata.Units.Items.ToDictionary(u => u.ID, u => u.StatsJSON);
		}
		return _unitJson;
	}

	public string GetConstant(string id)
	{
		return Gamedata.Constants.GetConstantByID(id);
	}

	public AICardModel GetCardModel(string id)
	{
		AICardModel model;
		if (!_cards.TryGetValue(id, out model))
		{
			// The row is dereferenced at once, so the id must exist in the cards table.
			CardModel card = Gamedata.Cards.GetCardModelByID(id);
			model = new AICardModel
			{
				ID = card.ID,
				Cost = card.Cost,
				Rarity = card.Rarity,
				Unit = card.Unit,
				SummonCount = card.SummonCount,
				LevelOffset = card.LevelOffset,
				_aiRoles = card.AIRoles?.Select(r => r.ToString()).ToList(),
				_aiActions = card.AIActions?.Select(a => a.ToString()).ToList(),
				Layout = card.Layout,
				FreeSpawn = card.FreeSpawn,
				SpawnInterval = card.SpawnInterval,
				ActInterval = card.ActInterval,
				Cooldown = card.Cooldown,
				ArenaUnlock = card.ArenaUnlock,
				GrowthFormula = card.GrowthFormula,
				SpawnAt = card.SpawnAt,
				_cardType = card.CardType.ToString(),
			};
			_cards[id] = model;
		}
		return model;
	}

	public AIUnitModel GetUnitModel(string id)
	{
		// Unlike card models, a new AIUnitModel is built on each call. The id must name a unit
		// row, since the row is dereferenced directly.
		UnitModel unit = Gamedata.Units.GetUnitModelByID(id);
		return new AIUnitModel
		{
			ID = unit.ID,
			Character = unit.Character,
			Program = unit.Program,
			StatsJSON = unit.StatsJSON,
			GrowthFormula = unit.GrowthFormula,
			RangeIndicatorPrefab = unit.RangeIndicatorPrefab,
			HealthBarSize = unit.HealthBarSize,
		};
	}

	public List<IntVector2> GetAILayout(string id)
	{
		return Gamedata.Layouts.GetLayoutByID(id);
	}

	/// <summary>
	/// The bot's pacing: the tutorial battle's own bot, else the one for the player's wins; with
	/// none, zero frequency, so the bot falls back to pvp_bot_action_frequency.
	/// </summary>
	public AIBotBehaviourData GetBotData()
	{
		// With no running game HailGame.Instance is null, so fte is false and the bot chosen by
		// wins is used.
		bool fte = HailGame.Instance != null && HailGame.Instance.BattleModeType == DataBattleMode.FTE;
		BotBehaviourData bot = Gamedata.BotBehaviours == null ? null : fte ? Gamedata.BotBehaviours.GetCurrentFteBot() : Gamedata.BotBehaviours.GetCurrentBotByWins();
		return bot == null ? new AIBotBehaviourData() : new AIBotBehaviourData { Id = bot.Id, ActionFrequency = bot.ActionFrequency, InitialCardWait = bot.InitialCardWait };
	}

	public List<AIProgramData> GetAIPrograms()
	{
		// Each program row becomes a fresh AIProgramData, in the order of the table's Items.
		return Gamedata.Programs.Items.Select(p => new AIProgramData
		{
			ID = p.ID,
			AndConditions = p.AndConditions,
			OrConditions = p.OrConditions,
			Condition = p.Condition,
			And = p.And,
			Order = p.Order,
			Special = p.Special,
			State = p.State,
			Commands = p.Commands,
			Bypass = p.Bypass,
		}).ToList();
	}
}
