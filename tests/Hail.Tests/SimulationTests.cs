/*
 * Exercises the battle simulation with no engine scene: fixed-point math, a troop taking a tower
 * and the timer ending the match, both ends of a match agreeing, the order of same-tick plays,
 * snapshot rollback, command replay, a bot, energy, the escalation and overtime timers, and the
 * client's own data tables. Provider gives the smallest battle data, taking its move speed table
 * and AI programs from the project's gamedata.json. NewBattle builds a match, Run advances it and
 * Tower finds a tower's registers. Recorder keeps each tick's register hash, so that two runs can
 * be compared tick by tick.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BELNEZA.Simulation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Hail.Tests
{
	/// <summary>
	/// Tests in one xUnit collection never run in parallel; the start tests share this collection,
	/// and with it the singletons used here, such as AIEventManager.Instance.
	/// </summary>
	[Collection("Engine")]
	public class SimulationTests
	{
		/// <summary>
		/// Resolved once, when the class is first used; every Provider reads constants and programs
		/// from the Gamedata parsed below.
		/// </summary>
		static readonly string GamedataFile = FindGamedataFile(AppContext.BaseDirectory);
		static readonly JObject Gamedata = JObject.Parse(File.ReadAllText(GamedataFile));

		/// <summary>
		/// Climbs one parent directory per call, starting from the test binaries, until it finds
		/// 002_Hail/Assets/Data/gamedata.json.
		/// </summary>
		static string FindGamedataFile(string dir)
		{
			string file = Path.Combine(dir, "002_Hail", "Assets", "Data", "gamedata.json");
			return File.Exists(file) ? file : FindGamedataFile(Path.GetDirectoryName(dir));
		}

		/// <summary>
		/// The smallest battle data: a king tower, an arena tower and one melee troop, run by the game
		/// data's AI programs.
		/// </summary>
		class Provider : IGameDataProvider
		{
			/// <summary>
			/// These fields are public so that a test can change one timer or the starting mana
			/// with an object initializer, as in new Provider { RegularTimer = 30 }.
			/// </summary>
			public int InitialMana = 5;
			public int RegularTimer = 180;
			public int EscalationTimer = 60;
			public int Overtime = 60;

			/// <summary>
			/// Stat strings keyed by unit id; GetUnitModel wraps them unparsed, and an unknown id
			/// throws KeyNotFoundException.
			/// </summary>
			readonly Dictionary<string, string> _units = new Dictionary<string, string>
			{
				{ "unit_king", "{\"id\":\"unit_king\",\"bmv\":0,\"btg\":2,\"bat\":1,\"ssz\":4,\"swt\":10,\"hhp\":2400,\"hhs\":1000,\"hrn\":7,\"hsi\":7,\"dbd\":50}" },
				{ "unit_arena", "{\"id\":\"unit_arena\",\"bmv\":0,\"btg\":2,\"bat\":1,\"ssz\":3,\"swt\":10,\"hhp\":1400,\"hhs\":800,\"hrn\":7,\"hsi\":7,\"dbd\":50}" },
				{ "unit_knight", "{\"id\":\"unit_knight\",\"bmv\":1,\"btg\":1,\"ssz\":2,\"swt\":1,\"sms\":60,\"hhp\":1800,\"hhs\":1200,\"hrn\":1,\"hsi\":5,\"dbd\":120,\"sdt\":1000}" },
			};
			/// <summary>
			/// Card JSON strings; NewBattle plays the two tower cards for each slot and gives each
			/// slot one card_knight.
			/// </summary>
			public readonly Dictionary<string, string> Cards = new Dictionary<string, string>
			{
				{ "card_tower_king", "{\"id\":\"card_tower_king\",\"c\":0,\"r\":0,\"un\":[\"unit_king\"],\"ct\":[1],\"of\":[0],\"lo\":\"\",\"t\":\"TOWER\",\"airoles\":[],\"aiact\":[]}" },
				{ "card_tower_arena", "{\"id\":\"card_tower_arena\",\"c\":0,\"r\":0,\"un\":[\"unit_arena\"],\"ct\":[1],\"of\":[0],\"lo\":\"\",\"t\":\"TOWER\",\"airoles\":[],\"aiact\":[]}" },
				{ "card_knight", "{\"id\":\"card_knight\",\"c\":3,\"r\":0,\"un\":[\"unit_knight\"],\"ct\":[1],\"of\":[0],\"lo\":\"\",\"t\":\"TROOP\",\"airoles\":[\"TANK\"],\"aiact\":[\"play_bridge\"]}" },
			};
			public readonly Dictionary<string, string> Constants = new Dictionary<string, string>
			{
				// The game data's: the move speed table is read once a process, and the games of later tests use it too.
				{ "ms_json", (string)Gamedata["constants"].First(c => (string)c["id"] == "ms_json")["value"] },
				{ "battle_special_cooldown_objective", "20" },
				{ "battle_boost_percentage", "30" },
				{ "battle_slow_percentage", "30" },
				{ "battle_stone_percentage", "50" },
			};

			public int GetInitialManaForPlayer() { return InitialMana; }
			public int GetManaInterval() { return 60; }
			public int GetMaxMana() { return 10; }
			public int GetUseCardCooldown() { return 1000; }
			public int GetEscalationMultiplier() { return 30; }
			public int GetRegularTimer() { return RegularTimer; }
			public int GetEscalationTimer() { return EscalationTimer; }
			public int GetOvertimeLength() { return Overtime; }
			public Dictionary<string, string> GetUnitJSONDictionary() { return _units; }
			/// <summary>
			/// Returns null for any id that is not listed in Constants.
			/// </summary>
			public string GetConstant(string id) { return Constants.TryGetValue(id, out var v) ? v : null; }
			/// <summary>
			/// Deserializes on every call, so each caller receives a new model object.
			/// </summary>
			public AICardModel GetCardModel(string id) { return JsonConvert.DeserializeObject<AICardModel>(Cards[id]); }
			public AIUnitModel GetUnitModel(string id) { return new AIUnitModel { ID = id, StatsJSON = _units[id] }; }
			public List<IntVector2> GetAILayout(string id) { return new List<IntVector2>(); }
			public AIBotBehaviourData GetBotData() { return new AIBotBehaviourData { Id = "bot", ActionFrequency = 1f }; }
			/// <summary>
			/// Re-reads the programs array from the parsed game data on each call.
			/// </summary>
			public List<AIProgramData> GetAIPrograms() { return Gamedata.Value<JArray>("programs").ToObject<List<AIProgramData>>(); }
		}

		/// <summary>Collects the register dump the system publishes to profilers each tick.</summary>
		class Recorder : AISystem.IAISystemProfiler
		{
			/// <summary>
			/// Keyed by tick; a tick that is simulated again overwrites its earlier hash.
			/// </summary>
			public readonly Dictionary<int, string> Registers = new Dictionary<int, string>();
			/// <summary>
			/// Returning true asks for a snapshot on every tick, so every simulated tick lands in
			/// Registers.
			/// </summary>
			public bool ShouldTakeSnapshot(int totalTicks) { return true; }
			public void PublishSnapshot(AISystem.AISystemSnapshotDescription description, int currentTick) { Registers[currentTick] = description.snapshotMD5; }
			public void CommandAdded(BaseAISystemCommand command) { }
		}

		/// <summary>Sets up a match as HailGame does: both loadouts, then both sides' towers, then tick 0.</summary>
		static AISystem NewBattle(string matchId, IGameDataProvider provider = null, bool bot = false, int localSlot = 0)
		{
			// Without a provider, the match gets a default Provider with its stock timers and
			// mana.
			var ai = new AISystem(provider ?? new Provider(), false, false, matchId);
			ai.LocalPriority = localSlot;
			if (bot)
			{
				// Slot 1 becomes the bot before any cards or towers are added.
				ai.AddBotForSlot(1);
			}
			// Each slot gets one card, then three tower commands, a king and two arenas; that
			// makes the six agents the tests count.
			for (int slot = 0; slot < 2; slot++)
			{
				var cards = new List<AICardData> { new AICardData(ai.GameDataProvider.GetCardModel("card_knight"), 1) };
				ai.AddCardsForSlot(slot, cards, new List<AICardData>());
				ai.AddAISystemCommand(new CreateTowerAISystemCommand(slot, "card_tower_king", 1, 4, ai));
				ai.AddAISystemCommand(new CreateTowerAISystemCommand(slot, "card_tower_arena", 1, 2, ai));
				ai.AddAISystemCommand(new CreateTowerAISystemCommand(slot, "card_tower_arena", 1, 1, ai));
			}
			// The first tick places the towers. After it TotalTicks is 1, which is why a snapshot
			// taken after a further Run(ai, 200) restores to 201.
			ai.Tick();
			return ai;
		}

		static void Run(AISystem ai, int ticks)
		{
			// Stops early once ShouldTick turns false, for example when the match is over, so
			// asking for more ticks than remain is harmless.
			for (int i = 0; i < ticks && ai.ShouldTick; i++)
			{
				ai.Tick();
				ai.LateTick();
			}
		}

		static AIRegisters Tower(AISystem ai, int slot, int objective)
		{
			// First throws if no agent matches, which is the case after a destroyed tower has been
			// removed.
			return ai.Agents.Values.Select(a => a.Registers).First(r => r.Slot == slot && r.Objective == objective);
		}

		[Fact]
		public void FIntCreateOverloadsAndArithmetic()
		{
			// Raw values carry 12 fractional bits: 1.0 is 4096 and 3 is 3 << 12.
			Assert.Equal(4096, FInt.OneF.RawValue);
			Assert.Equal(3 << 12, FInt.Create(3).RawValue);
			// The long overload scales only when passed true; with false, or with no flag, the
			// number is taken as the raw value.
			Assert.Equal(3 << 12, FInt.Create(3L, true).RawValue);
			Assert.Equal(3, FInt.Create(3L).RawValue);
			Assert.Equal(3, FInt.Create(3L, false).RawValue);
			// 1.5 × 4096 = 6144.
			Assert.Equal(6144, FInt.Create(1.5).RawValue);
			Assert.Equal(FInt.Create(10), FInt.Create(2.5) * 4);
			// 7 / 3 gives 2: the integer part is truncated.
			Assert.Equal(2, (FInt.Create(7) / 3).IntValue);
			// A value and its negation give negated results, as the two ends' mirrored boards need.
			Assert.Equal(0, FInt.Create(-0.5).IntValue);
			Assert.Equal(-(FInt.Create(0.3) * FInt.Create(0.3)).RawValue, (FInt.Create(-0.3) * FInt.Create(0.3)).RawValue);
			Assert.Equal(-3, (-FInt.Create(3)).IntValue);
			// 800 ms gives 24 ticks, which is 30 ticks per second; the timer tests below rely on
			// that rate.
			Assert.Equal(24, AIMath.MilisecondsToTicks(800));
			// 200 less 25 percent of 200 is 150.
			Assert.Equal(150, AIMath.IntSubtractMult(200, 25));
		}

		[Fact]
		public void FPointSqrtRoundsDown()
		{
			Assert.Equal(FInt.Create(5), FPoint.Sqrt(FInt.Create(25)));
			// √2 × 4096 ≈ 5792.6, and the result keeps 5792.
			Assert.Equal(5792, FPoint.Sqrt(FInt.Create(2)).RawValue);
			// Passing true builds the integer 900000000, whose root is 30000.
			Assert.Equal(FInt.Create(30000), FPoint.Sqrt2(FInt.Create(900000000L, true)));
			// Uses the 3-4-5 triangle, so the exact length is 5.
			Assert.Equal(FInt.Create(5), FIntVector2.Length(new FIntVector2(3, 4)));
		}

		[Fact]
		public void TroopTakesATowerAndTheTimerEndsTheMatch()
		{
			// A 30 second regular timer at 30 ticks a second is the 900 asserted as MatchEndedTick
			// below.
			var ai = NewBattle("battle-walk", new Provider { RegularTimer = 30 });
			Assert.Equal(6, ai.Agents.Count);
			ai.AddAISystemCommand(new UseCardAISystemCommand(0, 1, "card_knight", ai.TotalTicks, 0, 3500, 12000, ai));
			AIRegisters tower = Tower(ai, 1, 1);
			// Caps the walk at 2000 ticks, one tick at a time, so that the loop stops on the tick
			// the tower is flagged Destroy.
			for (int i = 0; i < 2000 && !tower.Destroy; i++)
			{
				Run(ai, 1);
			}
			// The fallen tower is still found by its id for five seconds.
			Run(ai, 1);
			Assert.NotNull(ai.GetAgentFromID(tower.AgentID));

			Run(ai, 2000);

			Assert.True(ai.MatchOver);
			Assert.Equal(900, ai.CurrentState.MatchEndedTick);
			// Slot 0's score is 1, for the single tower it took.
			Assert.Equal(1, (int)ai.CurrentState.players[0].score);
			Assert.Equal(0, (int)ai.CurrentState.players[1].score);
			// By the end the fallen tower's agent has left Agents.
			Assert.DoesNotContain(ai.Agents.Values, a => a.Registers.Slot == 1 && a.Registers.Objective == 1);
		}

		/// <summary>Each end of a match simulates it with its own side at the bottom: a troop's walk stands at mirrored points on both.</summary>
		[Fact]
		public void BothEndsOfAMatchSimulateTheSameBattle_Mirrored()
		{
			// Runs the same play twice, once with slot 0 as the local end and once with slot 1.
			var ends = new[] { 0, 1 }.Select(local =>
			{
				var ai = NewBattle("battle-mirror", null, false, local);
				ai.AddAISystemCommand(new UseCardAISystemCommand(0, 1, "card_knight", ai.TotalTicks, 0, 1000, 9000, ai));
				Run(ai, 300);
				return ai.Agents.Values.Select(a => a.Registers).OrderBy(r => r.AgentIndex)
					.Select(r => (r.AgentIndex, r.Health, local == 0 ? r.PosX : AISystem.GetInverseX(r.PosX), local == 0 ? r.PosY : AISystem.GetInverseY(r.PosY))).ToList();
			}).ToList();
			Assert.Equal(ends[0], ends[1]);
		}

		/// <summary>Plays that share a tick run in their order (SortIndex), whichever reached this end first.</summary>
		[Fact]
		public void PlaysSharingATick_RunInTheirOrder_WhicheverCameFirst()
		{
			var spawned = new[] { false, true }.Select(reversed =>
			{
				var ai = NewBattle("battle-order");
				// Both plays are for the same tick and differ only in ActionIndex, which is 1 for
				// slot 0 and 2 for slot 1.
				var plays = new[] { 0, 1 }.Select(slot => new UseCardAISystemCommand(slot, 1, "card_knight", ai.TotalTicks, 0, 1000, 9000, ai) { ActionIndex = slot + 1 }).ToList();
				if (reversed) plays.Reverse();
				plays.ForEach(ai.AddAISystemCommand);
				Run(ai, 2);
				// The owning slot of each agent, taken in AgentIndex order, shows which play
				// spawned first.
				return ai.Agents.Values.Select(a => a.Registers).OrderBy(r => r.AgentIndex).Select(r => r.Slot).ToList();
			}).ToList();
			Assert.Equal(spawned[0], spawned[1]);
		}

		[Fact]
		public void RestoredSnapshotResimulatesToTheSameState()
		{
			var ai = NewBattle("battle-rollback");
			var recorder = new Recorder();
			ai.RegisterProfiler(recorder);
			ai.AddAISystemCommand(new UseCardAISystemCommand(0, 1, "card_knight", ai.TotalTicks, 0, 3500, 12000, ai));
			Run(ai, 200);
			// Captures the state at tick 201 as compressed bytes.
			byte[] saved = CompressionHelper.CompressObject(ai.CreateSnapshot());
			Run(ai, 200);
			// Copied now, because the resimulation rewrites the same tick keys in
			// recorder.Registers.
			var firstRun = new Dictionary<int, string>(recorder.Registers);
			int energy = ai.GetEnergy(0);

			ai.RestoreAISystemState(CompressionHelper.DecompressObject(saved) as AISystem.AISystemSnapshot);
			Assert.Equal(201, ai.TotalTicks);
			Run(ai, 200);

			Assert.Equal(401, ai.TotalTicks);
			Assert.Equal(energy, ai.GetEnergy(0));
			// Ticks 201 to 400 are the ones simulated in both runs.
			for (int tick = 201; tick < 401; tick++)
			{
				Assert.Equal(firstRun[tick], recorder.Registers[tick]);
			}
		}

		[Fact]
		public void ReplayedCommandsReachTheSameEnd()
		{
			var ai = NewBattle("battle-replay");
			var recorder = new Recorder();
			ai.RegisterProfiler(recorder);
			ai.AddAISystemCommand(new UseCardAISystemCommand(0, 1, "card_knight", ai.TotalTicks, 0, 3500, 12000, ai));
			ai.AddAISystemCommand(new UseCardAISystemCommand(1, 1, "card_knight", ai.TotalTicks, 90, 14500, 10000, ai));
			Run(ai, 600);
			// Serializing to JSON strings makes the replay go through the text form of each
			// command.
			var json = ai.GetSerializedCommands().Select(c => JsonConvert.SerializeObject(c)).ToList();

			// Unlike NewBattle, the replay issues no tower commands itself; it receives them in
			// the loaded list.
			var replay = new AISystem(new Provider(), true, false, "battle-replay");
			replay.LocalPriority = 0;
			for (int slot = 0; slot < 2; slot++)
			{
				replay.AddCardsForSlot(slot, new List<AICardData> { new AICardData(replay.GameDataProvider.GetCardModel("card_knight"), 1) }, new List<AICardData>());
			}
			var replayed = new Recorder();
			replay.RegisterProfiler(replayed);
			replay.LoadSerializedCommands(json.Select(AISystem.GetDeserializedCommand).ToList());
			// 601 ticks match NewBattle's first tick plus the original's 600.
			Run(replay, 601);

			// The 8 commands are the six tower placements and the two card plays.
			Assert.Equal(8, json.Count);
			// The original's recorder was registered only after NewBattle's first tick, so only
			// the replay has an entry for tick 0.
			replayed.Registers.Remove(0);
			Assert.Equal(recorder.Registers, replayed.Registers);
			Assert.Equal(ai.CurrentState.players.Select(p => (int)p.score), replay.CurrentState.players.Select(p => (int)p.score));
		}

		[Fact]
		public void BotPlaysItsCardsByItself()
		{
			var ai = NewBattle("battle-bot", null, true);
			Run(ai, 600);

			// Single asserts that the bot played exactly one card in 600 ticks; OfType leaves out
			// the tower commands.
			var played = ai.GetSerializedCommands().OfType<UseCardAISystemCommand>().Single();
			Assert.Equal(1, played.Slot);
			Assert.True(played.PositionY < 16000, "the bot dropped its card outside its own half");
			// The spawned unit is looked for as a slot-1 agent whose Objective is 0.
			Assert.Contains(ai.Agents.Values, a => a.Registers.Slot == 1 && a.Registers.Objective == 0);
		}

		class Listener : IAIEventListener
		{
			public readonly List<AIEvent.AIEventTypes> Events = new List<AIEvent.AIEventTypes>();
			public void OnAIEvent(AIEvent e) { Events.Add(e.EventType); }
		}

		[Fact]
		public void CardRunsAtItsLaterTickAndIsRefusedWithoutEnergy()
		{
			var ai = NewBattle("battle-queue", new Provider { InitialMana = 2 });
			var listener = new Listener();
			// Registers the listener on the shared singleton for every event type.
			AIEventManager.Instance.RegisterForAllEvents(listener);
			// The two plays come due 30 and 31 ticks later; the starting mana is lowered to 2.
			ai.AddAISystemCommand(new UseCardAISystemCommand(0, 1, "card_knight", ai.TotalTicks, 30, 3500, 12000, ai));
			ai.AddAISystemCommand(new UseCardAISystemCommand(0, 1, "card_knight", ai.TotalTicks, 31, 3500, 12000, ai));

			Run(ai, 30);
			// After 30 ticks neither play has spawned anything yet.
			Assert.Equal(6, ai.Agents.Count);
			Run(ai, 2);

			// Only one knight spawned, and energy is spent down to 0; the other play was refused
			// with SHORT_MANA.
			Assert.Equal(7, ai.Agents.Count);
			Assert.Equal(0, ai.GetEnergy(0));
			Assert.Contains(AIEvent.AIEventTypes.SHORT_MANA, listener.Events);
		}

		[Fact]
		public void EscalationSpeedsUpEnergyAndADrawEndsAfterOvertime()
		{
			// The timers are given in seconds; at 30 ticks a second, 1 + 119 = 120 ticks is
			// exactly the four-second regular timer.
			var ai = NewBattle("battle-draw", new Provider { RegularTimer = 4, EscalationTimer = 2, Overtime = 2 });
			Run(ai, 119);
			Assert.Equal(8, ai.GetEnergy(0));
			Assert.False(ai.MatchOver);

			Run(ai, 100);

			Assert.True(ai.MatchOver);
			// 180 ticks is six seconds at 30 ticks a second.
			Assert.Equal(180, ai.CurrentState.MatchEndedTick);
			// Neither side took a tower, so the scores are equal and the match ends as a draw.
			Assert.Equal(ai.CurrentState.players[0].score, ai.CurrentState.players[1].score);
		}

		[Fact]
		public void BattleRunsOnTheClientGameDataTables()
		{
			Fresh.Engine();
			var manager = new GameObject("GamedataManager").AddComponent<BELNEZA.Client.GamedataManager>();
			var tables = JsonConvert.DeserializeObject<BELNEZA.Client.Gamedata.GamedataWrapper>(File.ReadAllText(GamedataFile));
			// The parsed tables are assigned through reflection on the manager's Gamedata
			// property.
			typeof(BELNEZA.Client.GamedataManager).GetProperty("Gamedata").SetValue(manager, tables);

			// Uses the client's own provider instead of the test Provider.
			var ai = NewBattle("battle-client", new AISystemClientGameDataProvider());
			Assert.Equal(6, ai.GetEnergy(0));
			ai.AddAISystemCommand(new UseCardAISystemCommand(0, 1, "card_knight", ai.TotalTicks, 0, 3500, 14000, ai));
			ai.AddAISystemCommand(new UseCardAISystemCommand(0, 1, "card_archers", ai.TotalTicks, 0, 3500, 13000, ai));
			Run(ai, 600);

			// The two plays of 3 each are taken from a start of 6, and 7 is gained over the 600
			// ticks.
			Assert.Equal(6 - 3 - 3 + 7, ai.GetEnergy(0));
			Assert.True(Tower(ai, 1, 1).Health < Tower(ai, 1, 1).Data.Health);
		}
	}
}
