/*
 * Runs a two-player battle simulation one fixed tick at a time, with 30 ticks to a second. The
 * constructor sets up the shared State, the timers and the seeded random generators, then
 * registers the object as the static Instance; SlotToTeam, State.player and the static helpers
 * read that Instance. Each Tick does several things in order: it adds mana and promotes delayed
 * commands, then advances the match timers, snapshots and sorts the agents, and rebuilds the
 * per-team k-d trees. It then runs every agent and bot, and repeats damage orders and queued
 * commands until nothing new runs. Last, it resolves body overlaps, counts down cooldowns and
 * posts a TICK event. Queued player commands are recorded for replay, and the whole state can be
 * serialized to JSON and restored to rewind the simulation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using BELNEZA.Keystone;

namespace BELNEZA.Simulation {

	public partial class AISystem : IKDTreeDelegate<AIRegisters>, IAIEventListener {

		public const int BOT_AIROLE_OFFENSIVE = 0;
		public const int BOT_AIROLE_DEFENSIVE = 1;
		public const int BOT_AIROLE_SUPPORT = 2;
		public const int BOT_AIROLE_TANK = 3;
		public const int BOT_AIROLE_SPAWNER = 4;
		public const int BOT_AIROLE_BUILDING = 5;

		public const int BOT_AIACTION_play_next_f_unit = 0;
		public const int BOT_AIACTION_play_next_f_tower = 1;
		public const int BOT_AIACTION_play_next_e_unit = 2;
		public const int BOT_AIACTION_play_next_e_tower = 3;
		public const int BOT_AIACTION_play_bridge = 4;
		public const int BOT_AIACTION_target_e_tower = 5;
		public const int BOT_AIACTION_target_e_unit = 6;

		/// <summary>Team 0, the local player's side at the bottom of the field.</summary>
		public enum Team {
			LEFT,
			RIGHT
		}

		/// <summary>
		/// The overlap and targeting code compares Data.MoveType against raw numbers: 0 is this
		/// static type, 3 is MOVETYPE_SPIN, and 1 and 2 line up with the ground and air target
		/// types below. Agents with MoveType 0 are marked as occupied grid cells when towers are
		/// registered or state is restored.
		/// </summary>
		public const int MOVETYPE_STATIC = 0;
		/// <summary>Spells: they target themselves and hit around where they land.</summary>
		public const int MOVETYPE_SPIN = 3;

		public const int AISTATE_IDLE = 0;
		public const int AISTATE_AGGRO = 1;

		/// <summary>
		/// Thirty ticks a second is also built into _tickRate, FRAMES_PER_SECOND and the
		/// millisecond-to-tick maths in StartUseCardCooldown and CountUseCardCooldown, so these
		/// values must agree.
		/// </summary>
		public const float SIMULATION_FREQUENCY_F = 30f;

		/// <summary>
		/// When an agent with this objective value dies, the opponent's score is set straight to 3
		/// and the match ends. Objective values 1 and 2 instead add to the opponent's objective
		/// total and score one point each.
		/// </summary>
		public const int KING_TOWER_OBJECTIVE = 4;

		public const int LEFT_TOWER_OBJECTIVE = 1;
		public const int RIGHT_TOWER_OBJECTIVE = 2;

		public const int CARD_TYPE_TROOP = 0;
		public const int CARD_TYPE_BUILDING = 1;
		public const int CARD_TYPE_SPELL = 2;
		public const int CARD_TYPE_TOWER = 3;
		public const int CARD_TYPE_SPECIAL = 4;

		public const int MOVE_TARGET_TYPE_BUILDING = 0;
		public const int MOVE_TARGET_TYPE_GROUND = 1;
		public const int MOVE_TARGET_TYPE_AIR = 2;
		public const int MOVE_TARGET_TYPE_SPELL = 3;
		public const int MOVE_TARGET_TYPE_TROOP = 4;

		public const int SIZE_FACTOR = 2;
		public const int DIA_SQ_TO_RAD_SQ = 4; // // DIA^2 / RAD^2 // if size factor is 2 -> = 2^2
		public const int DIA_TO_RAD = 2;

		/// <summary>
		/// Used as the upper bound when CheckForOverlaps clamps the weight-based slowdown of a
		/// displaced agent into the range 50..100.
		/// </summary>
		public const int INTERRUPT = 100;
		public const int RANGE_BUFFER = 5;

		/// <summary>
		/// KNOCKBACK_ROLLOFF is also read outside knockback: TrimAILog uses it as the per-agent log
		/// line limit, and GetClosestTargetAndDistance adds it to an agent's sight before
		/// converting to grid units.
		/// </summary>
		public const int KNOCKBACK_STRENGTH = 33;
		public const int KNOCKBACK_ROLLOFF = 10;
		public const int KNOCKBACK_STOP = 4;
		public const int KNOCKBACK_SMOOTH_OUT = 2;

		/// <summary>
		/// These indices hold the same values as the objective codes above (1, 2 and 4), so a
		/// tower's Registers.Objective can be compared with either set.
		/// </summary>
		public const int LEFT_TOWER_OBJECTIVE_INDEX = 1;
		public const int RIGHT_TOWER_OBJECTIVE_INDEX = 2;
		public const int CENTRAL_TOWER_OBJECTIVE_INDEX = 4;
		public const int TRANSFORM_PER_TICK = 3;


		public const float FRAMES_TO_SECONDS = 0.033f;

		/// <summary>
		/// Keys looked up through IGameDataProvider.GetConstant in the constructor; each value is
		/// parsed with int.TryParse.
		/// </summary>
		public const string CONSTANT_SPECIAL_COOLDOWN = "battle_special_cooldown_objective";
		public const string CONSTANT_BOOST_PERCENTAGE = "battle_boost_percentage";
		public const string CONSTANT_SLOW_PERCENTAGE = "battle_slow_percentage";
		public const string CONSTANT_STONE_PERCENTAGE = "battle_stone_percentage";

		public const int MILISECONDS_PER_TICK = 33;
		public const int FRAMES_PER_SECOND = 30;

		public const int RANGED_THRESHOLD = 1;


		/// <summary>
		/// The constructor overwrites these with int.TryParse, which stores 0 when the constant is
		/// missing or not a number. The initial values of 30, 30 and 50 therefore last only until
		/// the first AISystem is built.
		/// </summary>
		public static int Boost = 30;
		public static int Slow = 30;
		public static int StoneBonus = 50;

		public static string TickLog = string.Empty;

		/// <summary>
		/// The slot (0 or 1) that counts as team 0. It is still 0 while the constructor runs, so a
		/// new system always gives the local Player slot 0 and the opponent slot 1. SlotToTeam,
		/// TeamToSlot, State.player and GetInversePosition all read it through Instance.
		/// </summary>
		public int LocalPriority;


		/// <summary>
		/// Keyed by the agent ID built in CreateAgent. Simulation order never depends on this
		/// dictionary's enumeration order, because AIAgentSnapshot copies the agents out and sorts
		/// them by AgentIndex first.
		/// </summary>
		public Dictionary<string, AIAgent> Agents = new Dictionary<string, AIAgent>();
		/// <summary>
		/// Both generators get the same seed from AIHashCode of the match ID, so two simulations of
		/// the same match draw identical sequences. Without a match ID they are seeded from the
		/// current time and cannot be reproduced.
		/// </summary>
		public System.Random SeededRand;
		public System.Random SeededSpawnRand;

		/// <summary>
		/// Player-issued commands recorded by PreEnqueueCommandProcessing for replay;
		/// GetSerializedCommands returns them sorted by Tick and SortIndex.
		/// </summary>
		public List<BaseAISystemCommand> serializedCommands = new List<BaseAISystemCommand>();
		double _tickRate = 1.0 / 30.0;

		public bool IncludeAILogs;

		/// <summary>
		/// The index of the tick being simulated. It advances only at the very end of a completed
		/// Tick, so everything inside one Tick sees the same value.
		/// </summary>
		private int _totalFixedUpdateCount;
		private double _startTimestamp;
		public string _agentBufferStr;

		private IGameDataProvider _gameDataProvider;
		/// <summary>
		/// Copied into State.ShortMana when the match ends; nothing in this class changes it.
		/// </summary>
		public int ShortMana;

		/// <summary>
		/// Upper limit that GainEnergy clamps each player's energy to.
		/// </summary>
		private int _maxMana;
		private int _cooldown;

		/// <summary>
		/// Absolute tick numbers derived from the provider's second-based timers in the
		/// constructor. Escalation starts at regular minus escalation time, regular time ends at
		/// _regularTimeTicks, and overtime ends at _overTimeTicks.
		/// </summary>
		public int _regularTimeTicks;
		int _escalationTimeTick;
		int _overTimeTicks;
		int _specialCooldownTicks;

		/// <summary>
		/// Set by every energy change and cleared in NotifyManaChange, so however many changes
		/// happen in one tick, only one ENERGY_GENERATION event is posted.
		/// </summary>
		bool manaChanged;
		/// <summary>
		/// Set when regular time ends with equal scores. From then on, destroying any side tower
		/// ends the match at once in OnAIEvent.
		/// </summary>
		bool isOverTime;
		/// <summary>
		/// When true, LoadSerializedCommands queues replayed commands through the delayed
		/// dictionary, and PreEnqueueCommandProcessing stops recording commands.
		/// </summary>
		bool addDelayed;

		/// <summary>
		/// Next index handed out by RegisterAgent, starting at 1. It forms the prefix of every
		/// agent ID and is the sort key for deterministic agent order, tree tie-breaks and overlap
		/// parity.
		/// </summary>
		public int AgentIndex = 1;

		/// <summary>
		/// Both dictionaries are keyed by the tick on which a command runs. Delayed commands are
		/// copied into commandsDictionary by Tick when their tick arrives; they are never taken out
		/// of the delayed dictionary.
		/// </summary>
		public Dictionary<int, List<BaseAISystemCommand>> commandsDictionary = new Dictionary<int, List<BaseAISystemCommand>>();
		public Dictionary<int, List<BaseAISystemCommand>> delayedCommandsDictionary = new Dictionary<int, List<BaseAISystemCommand>>();

		List<string> _currentTickLogs = new List<string>();
		public List<string> _overallSimLogs = new List<string>();

		[Serializable]
		public class AISystemSnapshot {
			public int agentIndex;
			public int totalFixedUpdateCount;
			public State state;
			public List<AIDamageOrder> damageOrders;
			public Dictionary<string, AIAgent> agents;
		}
		/// <summary>
		/// Published to profilers. snapshotMD5 receives a semicolon-joined dump of key register
		/// values per agent, and logs holds a single joined string.
		/// </summary>
		public class AISystemSnapshotDescription {
			public int snapshotHash;
			public string snapshotMD5;
			public int tick;
			public List<string> logs;
			public string serializedSnapshot;
		}

		/// <summary>
		/// Profilers are polled once per completed tick through ShouldTakeSnapshot, and told about
		/// every recorded command through CommandAdded.
		/// </summary>
		public interface IAISystemProfiler {
			bool ShouldTakeSnapshot(int totalTicks);
			void PublishSnapshot(AISystemSnapshotDescription description, int currentTick);
			void CommandAdded(BaseAISystemCommand command);
		}

		[Serializable]
		public class State {
			public Player[] players = new Player[2];

			public State() { }
			/// <summary>
			/// Each Player is stored at its own slot index, so the two slots must differ or one
			/// player overwrites the other.
			/// </summary>
			public State(Player player, Player opponent) {
				players[player.slot] = player;
				players[opponent.slot] = opponent;
			}

			[JsonIgnore]
			public Player player { get { return players[Instance.LocalPriority]; } set { } }
			[JsonIgnore]
			public Player opponent { get { return players[1 - Instance.LocalPriority]; } set { } }

			/// <summary>
			/// The value is counted in ticks. ExecuteManaChanges takes the tick count modulo this
			/// value, so it must stay positive.
			/// </summary>
			public int ManaGenerationInterval;	// how often to increment mana
			public string RegularTimerResult;
			public string OvertimeResult;
			public int MatchEndedTick;
			public string MatchEndedResult;
			public int ShortMana;
			public int ExecuteUseCardCommands;
			public string RestoreSimTicks;
			public string LateUseCardCommandIds;
			public string MissedUseCardCommandIds;

			/// <summary>
			/// Maps the slot to a team first, so slot LocalPriority gives player and any other slot
			/// gives opponent.
			/// </summary>
			public Player GetAIPlayerForSlot(int slot) {
				return AISystem.SlotToTeam(slot) == 0 ? player : opponent;
			}
		}

		[Serializable]
		public class Player {
			public int slot;

			/// <summary>
			/// objective sums the objective values of the enemy towers this side has destroyed;
			/// score is capped at 3 in OnAIEvent.
			/// </summary>
			public SafeInt objective;
			public SafeInt score;

			/// <summary>
			/// useCount is the number of card uses waiting to reload, and cooldown is the remaining
			/// card cooldown in ticks. Both are driven by StartUseCardCooldown and
			/// CountUseCardCooldown.
			/// </summary>
			public int useCount;
			public int cooldown;

			/// <summary>
			/// Counts up by one every tick in CountSpecialCooldown, and jumps by
			/// _specialCooldownTicks when this side loses a side tower. SpecialIsAvailable compares
			/// it with specialCooldownFrames.
			/// </summary>
			public SafeInt specialCooldown;                 // # ticks tp allow uses of special card
			public SafeInt specialCooldownFrames;           // # frames tp allow uses of special card

			/// <summary>
			/// Energy reserved for pending plays but not yet deducted. Only team 0 ever has a value
			/// here, through RegisterSpendEnergy, SpendEnergy and RefundEnergy.
			/// </summary>
			[NonSerialized, JsonIgnore] public int spentEnergy;

			public SafeInt energy;                          // current amount of mana

			[NonSerialized, JsonIgnore] public AIBot bot;

			public AICardLoadout cardLoadout;               // player's cards

			[JsonIgnore]
			public int AvailableEnergy { get { return (int)(energy - spentEnergy); } }
		}

		public int TotalTicks {
			get { return _totalFixedUpdateCount; }
		}

		/// <summary>
		/// Pre-increments before returning, so the first call with the default increment returns 2,
		/// not 1.
		/// </summary>
		int commandIndex = 1;
		public int GetNextCommandIndex(int increment = 1) {
			return commandIndex += increment;
		}

		/// <summary>
		/// Damage scheduled for a future tick. Orders are applied in ExecuteDamageOrders and
		/// dropped in LateTick once executed or force-removed.
		/// </summary>
		List<AIDamageOrder> _damageOrders = new List<AIDamageOrder>();
		public List<AIDamageOrder> DamageOrders { get { return _damageOrders; } }

		private List<AIConfig_Transform> _transformConfig = new List<AIConfig_Transform>();

		/// <summary>
		/// Scratch lists reused every tick. GetAgentsFromRange and GetAgentsFromAgentSight both
		/// return _tempAgentList itself, so a caller must copy the result before calling either
		/// again.
		/// </summary>
		List<AIAgent> _agentBuffer = new List<AIAgent>();
		List<AIAgent> _tempAgentList = new List<AIAgent>();
		List<string> _tempStrList = new List<string>();

		public IGameDataProvider GameDataProvider { get { return _gameDataProvider; } }

		private List<IAISystemProfiler> aiSystemProfilers = new List<IAISystemProfiler>();

		bool _isSandboxMode;
		bool _isFTEMode;

		/// <summary>
		/// ShouldTick gates both Tick and LateTick. MatchOver is set by EndMatch, and Tick turns
		/// ShouldTick off once the tick that ended the match has finished.
		/// </summary>
		public bool ShouldTick { get; private set; }
		public bool MatchOver { get; private set; }

		State _state;

		/// <summary>
		/// Instance is assigned first because the State setup below reads Instance.LocalPriority,
		/// and SlotToTeam reads it later. The provider supplies starting mana, mana interval,
		/// maximum mana and the timers.
		/// </summary>
		public AISystem(IGameDataProvider gameDataProvider, bool addDelayedCommands, bool isSandboxMode, string matchID = "", bool isFTEMode = false) {
			Instance = this;
			addDelayed = addDelayedCommands;
			_isSandboxMode = isSandboxMode;
			_isFTEMode = isFTEMode;
			AgentIndex = 1;
			commandIndex = 1;
			MatchId = matchID;

			if (!string.IsNullOrEmpty(matchID)) {
				// Two separate generators with the same seed, so using one does not shift the
				// other's sequence.
				SeededRand = new System.Random(AIHashCode(matchID));
				SeededSpawnRand = new System.Random(AIHashCode(matchID));
			} else {
				SeededRand = new System.Random(AIHashCode(DateTime.Now.ToString()));
				SeededSpawnRand = new System.Random(AIHashCode(DateTime.Now.ToString()));
			}

			AIWorld world = new AIWorld();
			AIEventManager evtManager = new AIEventManager();

			_gameDataProvider = gameDataProvider;


			Player player = new Player() { slot = Instance.LocalPriority, energy = (SafeInt)gameDataProvider.GetInitialManaForPlayer() };
			Player opponent = new Player() { slot = 1 - Instance.LocalPriority, energy = (SafeInt)gameDataProvider.GetInitialManaForPlayer() };
			_state = new State(player, opponent);
			// Mana generation interval in ticks, used as the modulo in ExecuteManaChanges and
			// later replaced by the escalation value.
			CurrentState.ManaGenerationInterval = gameDataProvider.GetManaInterval();

			_maxMana = gameDataProvider.GetMaxMana();
			_maxMana = gameDataProvider.GetMaxMana();
			_regularTimeTicks = SecondsToTicks(gameDataProvider.GetRegularTimer());
			// Escalation begins this many ticks in; for example, a 180 s regular timer and a 60 s
			// escalation timer give SecondsToTicks(120) = tick 3600.
			_escalationTimeTick = SecondsToTicks(gameDataProvider.GetRegularTimer() - gameDataProvider.GetEscalationTimer());
			_overTimeTicks = _regularTimeTicks + SecondsToTicks(gameDataProvider.GetOvertimeLength());
			int.TryParse(gameDataProvider.GetConstant(CONSTANT_SPECIAL_COOLDOWN), out _specialCooldownTicks);
			// A missing or non-numeric constant parses as 0 and falls back to 20 seconds, which
			// SecondsToTicks turns into 600 ticks.
			if (_specialCooldownTicks == 0) {
				_specialCooldownTicks = 20;
			}
			_specialCooldownTicks = SecondsToTicks(_specialCooldownTicks);

			// The system listens to its own events: DEATH, SPAWN_SPECIAL and TIMER_END are handled
			// in OnAIEvent.
			AIEventManager.Instance.RegisterForAllEvents(this);

			int.TryParse(gameDataProvider.GetConstant(CONSTANT_BOOST_PERCENTAGE), out Boost);
			int.TryParse(gameDataProvider.GetConstant(CONSTANT_SLOW_PERCENTAGE), out Slow);
			int.TryParse(gameDataProvider.GetConstant(CONSTANT_STONE_PERCENTAGE), out StoneBonus);

			ShouldTick = true;
			MatchOver = false;
		}

		/// <summary>
		/// The setter is empty, so CurrentState always returns the one State built in the
		/// constructor; RestoreAISystemState populates that object in place.
		/// </summary>
		public State CurrentState {
			get { return _state; }
			private set { }
		}

		public string MatchId { get; private set; }

		/// <summary>
		/// Lets code without a reference to the system read the current tick. It returns 0 when no
		/// system exists.
		/// </summary>
		public static int GetTotalFixedUpdateCount () {
			return Instance != null ? Instance._totalFixedUpdateCount : 0;
		}

		public bool SandboxMode {
			get { return _isSandboxMode; }
			private set { }
		}

		/// <summary>
		/// The most recently constructed system, cleared in CleanUp. Static helpers such as
		/// SlotToTeam treat slot and team as equal while it is null.
		/// </summary>
		public static AISystem Instance { get; private set; }

		#region IAIEventListener

		/// <summary>
		/// Reacts to match events. SPAWN_SPECIAL forwards activation to the first registered tower
		/// of the spawning team, so towers must be registered first. DEATH reads the agent ID from
		/// e.Arg and the dying agent's slot from e.Agent. Only agents with a positive objective
		/// change the score. A king tower ends the match. A side tower scores for the other side
		/// and adds special-cooldown ticks to the side that lost it, and it also ends the match in
		/// overtime.
		/// </summary>
		public void OnAIEvent(AIEvent e) {
			if (e == null) {
				return;
			}

			switch (e.EventType) {
			case AIEvent.AIEventTypes.SPAWN:
				if (e.Agent != null) {
					Player player = _state.GetAIPlayerForSlot(e.Agent.Registers.Slot);
				}
				break;
			case AIEvent.AIEventTypes.SPAWN_SPECIAL:
				if (e.Agent != null) {
					if (SlotToTeam(e.Agent.Registers.Slot) == 0) {
						AIEventManager.Instance.Post(new AIEvent(_playerTowers[0], AIEvent.AIEventTypes.ACTIVATE_SPECIAL, e.Arg));
					}
					else {
						AIEventManager.Instance.Post(new AIEvent(_opponentTowers[0], AIEvent.AIEventTypes.ACTIVATE_SPECIAL, e.Arg));
					}
				}
				break;
			case AIEvent.AIEventTypes.DEATH:
				string agentId = (string)e.Arg;
				AIAgent theAgent = Instance.GetAgentFromID(agentId);
				Player aiPlayer = _state.GetAIPlayerForSlot(e.Agent.Registers.Slot);
				if (theAgent.Registers.Objective == KING_TOWER_OBJECTIVE) {
					Player opp = _state.GetAIPlayerForSlot(1 - e.Agent.Registers.Slot);
					opp.score = 3;
					CurrentState.MatchEndedResult = "MATCH KING DESTROYED - SCORE IS SLOT 0 [" + _state.GetAIPlayerForSlot(0).score.ToString() + "] SLOT 1 [" + _state.GetAIPlayerForSlot(1).score.ToString() + "]";

					AIEvent tickEvent = new AIEvent( theAgent, AIEvent.AIEventTypes.OBJECTIVE_SCORE, e.Arg );
					AIEventManager.Instance.Post( tickEvent );

					EndMatch();
				}
				else {
					if (theAgent.Registers.Objective > 0) {
						Player opp = _state.GetAIPlayerForSlot(1 - e.Agent.Registers.Slot);
						// The opponent of the destroyed tower's owner gets the tower's objective
						// value, 1 or 2, added to its total, and one score point up to a maximum
						// of 3.
						opp.objective += theAgent.Registers.Objective;
						if (opp.score < 3) {
							opp.score++;
						}

						// aiPlayer is the owner of the destroyed tower, so the side that just lost
						// a tower gets its special counter pushed forward by the configured
						// cooldown.
						aiPlayer.specialCooldown += _specialCooldownTicks;

						AIEvent tickEvent = new AIEvent(theAgent, AIEvent.AIEventTypes.OBJECTIVE_SCORE, e.Arg);
						AIEventManager.Instance.Post(tickEvent);

						AIEvent specialCooldownObjective = new AIEvent(theAgent, AIEvent.AIEventTypes.UPDATE_SPECIAL_COOLDOWN, _specialCooldownTicks);
						AIEventManager.Instance.Post(specialCooldownObjective);

						if (isOverTime) {
							CurrentState.MatchEndedResult = "MATCH TOWER DESTROYED - SCORE IS SLOT 0 [" + _state.GetAIPlayerForSlot(0).score.ToString() + "] SLOT 1 [" + _state.GetAIPlayerForSlot(1).score.ToString() + "]";
							EndMatch();
						}
					}
				}

				break;
			case AIEvent.AIEventTypes.TIMER_END:
				CurrentState.MatchEndedResult = "MATCH TIMER END - SCORE IS SLOT 0 [" + _state.GetAIPlayerForSlot(0).score.ToString() + "] SLOT 1 [" + _state.GetAIPlayerForSlot(1).score.ToString() + "]";
				EndMatch();
				break;
			}
		}

		#endregion
		public void PauseAI() {
			ShouldTick = false;
		}

		/// <summary>
		/// Stops further ticks only indirectly: Tick checks MatchOver after finishing the current
		/// tick. The END_MATCH event is posted with the final tick number already stored in State.
		/// </summary>
		void EndMatch() {
			MatchOver = true;
			CurrentState.ShortMana = ShortMana;
			CurrentState.MatchEndedTick = TotalTicks;
			AIEventManager.Instance.Post(new AIEvent(null, AIEvent.AIEventTypes.END_MATCH, null));
		}

		#region Cards and Deck

		/// <summary>
		/// Should run before AddCardsForSlot for the same slot, because AddCardsForSlot hands the
		/// loadout only to a bot that already exists.
		/// </summary>
		public void AddBotForSlot(int slot) {
			Player player = _state.GetAIPlayerForSlot(slot);
			AIBot bot = new AIBot(player, slot, _gameDataProvider.GetBotData());
			player.bot = bot;
		}

		/// <summary>
		/// Replaces the slot's loadout and takes the special card's cooldown from its model as
		/// specialCooldownFrames, which SpecialIsAvailable compares with.
		/// </summary>
		public AICardLoadout AddCardsForSlot(int slot, List<AICardData> cards, List<AICardData> abilityCards, bool randomize = true) {
			Player player = _state.GetAIPlayerForSlot(slot);
			player.cardLoadout = new AICardLoadout();
			player.cardLoadout.Init(cards, abilityCards, randomize);

			if (player.cardLoadout.Special != null) {
				player.specialCooldownFrames = player.cardLoadout.Special.Model.Cooldown;
			}

			if (player.bot != null) {
				player.bot.AddCards(player.cardLoadout);
			}

			return player.cardLoadout;
		}

        #endregion

        #region Simulation / Tick / Logic

        /// <summary>
        /// Meant to run after Tick. It is the only place where executed or force-removed damage
        /// orders are removed, so they remain visible to FindDamageOrder until then.
        /// </summary>
        public void LateTick() {
			if (!ShouldTick) {
				return;
			}

			//Remove unused damage orders
			RemoveDamageOrders();
		}

		/// <summary>
		/// Collects active, living agents of other slots around a point. An agent qualifies only if
		/// its MoveType does not exceed targetType, and only if the centre distance minus both size
		/// radii is within the grid-converted range. It returns the shared _tempAgentList.
		/// </summary>
		public List<AIAgent> GetAgentsFromRange(IntVector2 pos, int slot, int range, int size, int targetType) {
			_tempAgentList.Clear();
			foreach (var kv in Agents) {
				AIAgent agent = kv.Value;
				AIRegisters reg = agent.Registers;

				if (!reg.Active || reg.Slot == slot || reg.Health <= 0) {
					continue;
				}
				if (targetType < agent.Registers.Data.MoveType) {
					continue;
				}

				int gridRange = AIMath.RangeToGrid(range);
				int surfaceDistance = AIMath.GridDistance(pos.X, pos.Y, 0, reg.PosX, reg.PosY, 0);
				surfaceDistance -= AIMath.GetSizeRadius(size);
				surfaceDistance -= AIMath.GetSizeRadius(reg.Size);

				if (surfaceDistance <= gridRange) {
					_tempAgentList.Add(agent);
				}
			}

			return _tempAgentList;
		}

		/// <summary>
		/// Looks the other way from GetAgentsFromRange. It finds enemy agents whose own Sight
		/// reaches the position and whose TargetType is at least the given moveType, measuring
		/// surface distance after subtracting both size radii.
		/// </summary>
		public List<AIAgent> GetAgentsFromAgentSight(IntVector2 tPos, int slot, int moveType, int size) {
			_tempAgentList.Clear();
			foreach (var kv in Agents) {
				AIAgent agent = kv.Value;
				if (!agent.Registers.Active) {
					continue;
				}
				if (agent.Registers.Slot == slot) {
					continue;
				}
				if (agent.Registers.Health <= 0) {
					continue;
				}
				if (agent.Registers.Data.TargetType < moveType) {
					continue;
				}

				AIRegisters reg = agent.Registers;

				int gridRange = AIMath.RangeToGrid((int)agent.Registers.Data.Sight);
				int surfaceDistance = AIMath.GridDistance(reg.PosX, reg.PosY, 0, tPos.X, tPos.Y, 0);
				surfaceDistance -= AIMath.GetSizeRadius(reg.Size);
				surfaceDistance -= AIMath.GetSizeRadius(size);

				if (surfaceDistance <= gridRange) {
					_tempAgentList.Add(agent);
				}
			}

			return _tempAgentList;
		}

		/// <summary>
		/// Runs one simulation step; the order of the steps below is what keeps both ends of a
		/// match in lockstep.
		/// </summary>
		public void Tick() {
			if (!ShouldTick) {
				return;
			}

			// Comes first so that mana is granted on every tick divisible by the interval,
			// including tick 0, where both sides gain one energy.
			ExecuteManaChanges();

			#region Delayed Commands
			// Delayed commands enter the live queue through AddAISystemCommand, so they pass the
			// same duplicate check, recording and enqueue events as direct commands.
			if (delayedCommandsDictionary.ContainsKey(_totalFixedUpdateCount)) {
				List<BaseAISystemCommand> delayedCommands = delayedCommandsDictionary[_totalFixedUpdateCount];
				if (delayedCommands.Count > 0) {
					for (int i = 0; i < delayedCommands.Count; i++) {
						AddAISystemCommand(delayedCommands[i]);
					}
				}
			}
			#endregion

			ExecuteAIStateChanges();

			// Commands for the very first tick run before any agent exists in the snapshot, so
			// initial commands take effect on tick 0. The loop below skips them because they are
			// marked as already executed.
			if (_totalFixedUpdateCount == 0) {
				ExecuteCommandsForTick(_totalFixedUpdateCount);
			}

			// The sorted agent snapshot built here is used for the tree build, agent execution and
			// overlap resolution of this tick.
			AIAgentSnapshot(ref _agentBuffer);

			// The trees are built from positions at the start of the tick, before any agent moves,
			// so target searches during this tick see those positions.
			BuildPlayerAndOpponentAgentsPositionsTree(_agentBuffer);

			ExecuteAgentProgram(_agentBuffer);

			#region Bot Brain

			// Bots decide after all agents have run, so they see this tick's agent results.
			if (_state.player.bot != null) {
				_state.player.bot.TickBot();
			}
			if (_state.opponent.bot != null) {
				_state.opponent.bot.TickBot();
			}

			#endregion

			// Executing commands can schedule new damage orders or further commands for this same
			// tick, so both are repeated until a pass runs no command or ticking has been stopped.
			int commandCount;
			do {
				commandCount = 0;

				ExecuteDamageOrders();

				commandCount = ExecuteCommandsForTick(_totalFixedUpdateCount);
			} while (commandCount > 0 && ShouldTick);

			// Returning here leaves _totalFixedUpdateCount unchanged, so a stopped simulation does
			// not advance its tick.
			if (!ShouldTick) {
				return;
			}


			// Overlaps are resolved after all moves, damage and commands of the tick.
			CheckForOverlaps(_agentBuffer);

			NotifyManaChange();

			CountSpecialCooldown();
			CountUseCardCooldown();
			RunTransformConfig();

			AIEvent tickEvent = new AIEvent(null, AIEvent.AIEventTypes.TICK, 0);
			AIEventManager.Instance.Post(tickEvent);

			// Profilers are called before the tick counter advances, so a snapshot carries the
			// number of the tick it describes.
			SnapshotAISystemProfile();

			_totalFixedUpdateCount++;

			if (MatchOver) {
				ShouldTick = false;
			}
		}

		/// <summary>
		/// Drives the match clock: a per-second event, the switch to escalation mana, the end of
		/// regular time and the end of overtime. Sandbox mode skips all of it. FTE mode skips it
		/// too, so in those modes the match never ends by time.
		/// </summary>
		void ExecuteAIStateChanges() {
			if (_isSandboxMode) {
				return;
			}

			if (!_isFTEMode) {
				if (_totalFixedUpdateCount % SecondsToTicks(1) == 0) {
					// The posted value counts seconds starting from 1: tick 0 reports 1 and tick
					// 30 reports 2.
					AIEvent tickEvent = new AIEvent(null, AIEvent.AIEventTypes.ON_TICK_HIT_SECOND, TicksToSeconds(_totalFixedUpdateCount) + 1);
					AIEventManager.Instance.Post(tickEvent);
				}

				// These branches are exclusive; if the escalation tick ever equalled the
				// regular-time tick, only escalation would be handled on that tick.
				if (_totalFixedUpdateCount == _escalationTimeTick) {
					CurrentState.OvertimeResult = "SLOT 0 [" + _state.GetAIPlayerForSlot(0).score.ToString() + "] SLOT 1 [" + _state.GetAIPlayerForSlot(1).score.ToString() + "]";
					CurrentState.ManaGenerationInterval = _gameDataProvider.GetEscalationMultiplier();
					NotifyManaEscalation(CurrentState.ManaGenerationInterval);
				} else if (_totalFixedUpdateCount == _regularTimeTicks) {
					CurrentState.RegularTimerResult = "SLOT 0 [" + _state.GetAIPlayerForSlot(0).score.ToString() + "] SLOT 1 [" + _state.GetAIPlayerForSlot(1).score.ToString() + "]";

					// A decided score ends the match at regular time. A tie instead switches to
					// overtime, where the next side-tower kill or the overtime limit ends it.
					if (_state.player.score != _state.opponent.score) {
						AIEvent timerEndEvent = new AIEvent(null, AIEvent.AIEventTypes.TIMER_END, null);
						AIEventManager.Instance.Post(timerEndEvent);
						return;
					} else {
						isOverTime = true;
					}
				} else if (_totalFixedUpdateCount >= _overTimeTicks) {
					AIEvent timerEndEvent = new AIEvent(null, AIEvent.AIEventTypes.TIMER_END, null);
					AIEventManager.Instance.Post(timerEndEvent);
					return;
				}
			}
		}

		/// <summary>
		/// Both slots gain one energy each time the tick count is a multiple of the interval; with
		/// an interval of 60, that happens at ticks 0, 60, 120 and so on.
		/// </summary>
		void ExecuteManaChanges() {
			if (_totalFixedUpdateCount % CurrentState.ManaGenerationInterval == 0) {
				GainEnergy(0);
				GainEnergy(1);
			}
		}

		void NotifyManaChange() {
			if (manaChanged) {
				manaChanged = false;
				AIEvent manaEvent = new AIEvent(null, AIEvent.AIEventTypes.ENERGY_GENERATION, _state);
				AIEventManager.Instance.Post(manaEvent);
			}
		}

		void NotifyManaEscalation(int multiplier) {
			AIEvent specialMechanicEvent = new AIEvent(null, AIEvent.AIEventTypes.ENERGY_ESCALATION, multiplier);
			AIEventManager.Instance.Post(specialMechanicEvent);
		}

		/// <summary>
		/// Runs this tick's pending commands in SortIndex order, working on a sorted copy so the
		/// stored list is untouched. Commands whose CanExecute fails stay unexecuted and are tried
		/// again on the next pass of Tick's loop. The return value counts the commands that
		/// actually ran.
		/// </summary>
		int ExecuteCommandsForTick (int tick) {
			if (!commandsDictionary.ContainsKey(tick)) {
				return 0;
			}

			var commands = commandsDictionary[tick].OrderBy(c => c.SortIndex).ToList();

			int commandCount = 0;
			for (int c=0; c<commands.Count; c++) {
				if (commands[c].AlreadyExecuted) {
					continue;
				}

				UseCardAISystemCommand useCardCommand = commands[c] as UseCardAISystemCommand;
				if (useCardCommand != null) {
					// A use-card command that names a previous action needs that action to be
					// present in either queue. Otherwise a MISSED_ACTION event is posted, and the
					// rest of this tick's commands are abandoned by returning 0, which also ends
					// Tick's command loop.
					if (!string.IsNullOrEmpty(useCardCommand.LastActionID) && !IsDuplicateCommand(useCardCommand.LastActionID)) {
						AIEventManager.Instance.Post(new AIEvent(null, AIEvent.AIEventTypes.MISSED_ACTION, null));
						return 0;
					}
					// Counted on every pass that reaches a not-yet-executed use-card command,
					// whether or not it can run yet.
					_state.ExecuteUseCardCommands++;
				}

				if (commands[c].CanExecute()) {
					commandCount++;
					// The command is marked as executed before Execute, so a command that queues
					// more commands for this tick cannot be run a second time by a later pass.
					commands[c].AlreadyExecuted = true;
					commands[c].Execute();

					if (commands[c].OnExecuteEvents != null) {
						for (int i=0; i<commands[c].OnExecuteEvents.Count; i++) {
							AIEventManager.Instance.Post(commands[c].OnExecuteEvents[i]);
						}
					}
				}
			}

			return commandCount;
		}

		/// <summary>
		/// Copies all agents into the buffer, then drops from Agents those destroyed at least 5
		/// seconds (150 ticks) ago. Those dropped agents still take part in this tick through the
		/// buffer. Sorting by AgentIndex gives a fixed order that does not depend on dictionary
		/// enumeration.
		/// </summary>
		void AIAgentSnapshot(ref List<AIAgent> agentBuffer) {
			agentBuffer.Clear();
			_agentBufferStr = string.Empty;

			foreach (var agentRecord in Agents) {
				agentBuffer.Add(agentRecord.Value);
			}

			for (int e=0; e<agentBuffer.Count; e++) {
				if ( agentBuffer[e].Registers.Destroy && agentBuffer[e].Registers.DestroyTick + SecondsToTicks(5) <= TotalTicks) {
					Agents.Remove(agentBuffer[e].AgentID);
				}

				agentBuffer[e].Registers.LastTick = _totalFixedUpdateCount;
			}

			agentBuffer.Sort( delegate( AIAgent x, AIAgent y ) {
				return x.Registers.AgentIndex.CompareTo( y.Registers.AgentIndex );
			} );
		}

		/// <summary>
		/// Runs each agent's program in AgentIndex order, skipping agents marked for destruction.
		/// </summary>
		void ExecuteAgentProgram (List<AIAgent> agentBuffer) {
			for (int i = 0; i < agentBuffer.Count; i++) {
				var agent = agentBuffer[i];
				if (agent == null || agent.Registers.Destroy) {
					continue;
				}
				agent.Registers.Slot = agent.Registers.Slot;
				agent.Execute();
			}
		}

		/// <summary>
		/// Walks backwards so that RemoveAt does not shift entries that have not been checked yet.
		/// </summary>
		void RemoveDamageOrders() {
			for (int i=_damageOrders.Count-1; i >= 0; i--) {
				if (_damageOrders[i].WasExecuted || _damageOrders[i].ForceRemove) {
					_damageOrders.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Applies every order whose tick has been reached. Marking the order first means a repeat
		/// pass of Tick's loop, or a re-entrant call, cannot apply it twice. Orders added during
		/// ApplyDamage are picked up in the same loop because Count is re-read on every iteration.
		/// </summary>
		void ExecuteDamageOrders() {
			for (int i = 0; i < _damageOrders.Count; i++) {
				if (_totalFixedUpdateCount >= _damageOrders[i].Tick && !_damageOrders[i].WasExecuted) {
					_damageOrders[i].WasExecuted = true;

					_damageOrders[i].ApplyDamage();
				}
			}
		}

		/// <summary>
		/// Only ground agents (MoveType 1) that cannot jump the river are pushed out. The radius
		/// passed in is Size * 1000 / 2, so a Size 2 agent is treated as 1000 units across its
		/// radius.
		/// </summary>
		void CheckRiverOverlap (AIRegisters reg) {
			if (reg.Data.MoveType == 1 && reg.Data.CanJumpRiver == 0) {
				IntVector2 avoidVector = AIWorld.GetRiverAvoidVector(reg.PosX, reg.PosY, reg.Size * 1000 / 2);

				if (avoidVector.X != 0 || avoidVector.Y != 0) {
					reg.PosX += avoidVector.X;
					reg.PosY += avoidVector.Y;
				}
			}
		}

		/// <summary>
		/// Writes back only when AIWorld moved the point.
		/// </summary>
		void ClampInBounds (AIRegisters reg) {
			int posX = reg.PosX;
			int posY = reg.PosY;
			AIWorld.ClampInBounds(ref posX, ref posY);

			if (reg.PosX != posX || reg.PosY != posY) {
				reg.PosX = posX;
				reg.PosY = posY;
			}
		}

		/// <summary>
		/// Separates overlapping bodies, using only moving agents (ProgramIndex 2) as the active
		/// side. Each active agent searches the all-agents tree within the largest non-objective
		/// Size times 1000 and, after filtering pairs by movement type, team, target rules and
		/// immunity, pushes one or both bodies apart in a ratio set by their weights. It also fills
		/// OverlapIDs for spell-over-building hits and records each agent's net shift in OverlapX
		/// and OverlapY.
		/// </summary>
		void CheckForOverlaps(List<AIAgent> agentBuffer) {
			int count = agentBuffer.Count;

			FIntVector2 W;
			FIntVector2 push;
			FIntVector2 moveDir;
			// FInt constants: grid units per size step, a halving divisor, the divisor for squared
			// distances, the divisor that shrinks each push, and the size from which a light agent
			// ignores its own size.
			FInt gridSize = FInt.Create(1000, true);
			FInt half = FInt.Create(2, true);
			FInt quarterSquared = FInt.Create(4, true);
			FInt reduceBuffer = FInt.Create(16, true);
			FInt pointThreshold = FInt.Create(3, true);

			int largestSize = 0;
			// The search radius only needs to cover the biggest body that can overlap. Objective
			// agents are left out of this maximum, but their OverlapIDs are still cleared here
			// like everyone else's.
			for (int i = 0; i < count; i++) {
				var agent = agentBuffer[i];
				var reg = agent.Registers;

				reg.OverlapIDs.Clear();
				if (reg.Objective > 0) {
					continue;
				}

				if (reg.Data.Size > largestSize) {
					largestSize = reg.Data.Size;
				}
			}
			largestSize *= gridSize.IntValue;

			for (int agentIndex = 0; agentIndex < count; agentIndex++) {
				var agent = agentBuffer[agentIndex];
				var agentAReg = agent.Registers;

				// Each agent is resolved only on every other tick: on even ticks odd-indexed
				// agents run, and on odd ticks even-indexed ones do. This halves the pair work
				// while keeping the order deterministic.
				if ((agentAReg.AgentIndex & 1) == (TotalTicks & 1)) {
					continue;
				}

				////Agent A
				if (agent == null || !agentAReg.Active) {
					continue;
				}
				if (!agentAReg.Interactable) {
					continue;
				}
				if ( agentAReg.Data.NotTargettable == 1 || ( agentAReg.Data.NotTargettable == 2 && agentAReg.ProgramIndex != 2 )) {
					continue;
				}
				if (agentAReg.Data.AgentType == 4) {
					continue;
				}

				FInt AX = FInt.Create((long)agentAReg.PosX, true);
				FInt AY = FInt.Create((long)agentAReg.PosY, true);

				var aData = agentAReg.Data;
				FInt AWeight = FInt.Create((long)aData.Weight, true);

				FInt signA = FPoint.Sign(AWeight);

				agentAReg.OverlapX = 0;
				agentAReg.OverlapY = 0;


				int oldX = agentAReg.PosX;
				int oldY = agentAReg.PosY;

				// Only agents running program index 2 act as the active side; their move for this
				// tick is normalised into moveDir for the side-step test below.
				if (agentAReg.ProgramIndex == 2) {
					FInt AMoveX = FInt.Create((long)agentAReg.MoveX, true);
					FInt AMoveY = FInt.Create((long)agentAReg.MoveY, true);

					FInt AMoveLength;
					moveDir.X = AMoveX;
					moveDir.Y = AMoveY;

					AMoveLength = FIntVector2.Length(moveDir);
					if (AMoveLength.RawValue != 0) {
						moveDir.X /= AMoveLength;
						moveDir.Y /= AMoveLength;
					}

					_allAgentsTree.FindRange(agentAReg, largestSize, _validOverlapTargets);
					for (int j = 0; j < _validOverlapTargets.Count; j++) {
						var agentBReg = _validOverlapTargets[j];

						if (!agentBReg.Active) {
							continue;
						}
						if (!agentBReg.Interactable) {
							continue;
						}
						if (agentBReg.Data.NotTargettable == 1 || (agentBReg.Data.NotTargettable == 2 && agentBReg.ProgramIndex != 2)) {
							continue;
						}

						//// Test Generic Skip
						var bData = agentBReg.Data;

						if (aData.Size == 0 || bData.Size == 0) {
							continue;
						}
						// Static bodies (0) ignore spin bodies (3), air (2) never collides with
						// static, and spin over static only records a touch for enemy
						// damage-on-move spells before skipping the push.
						if (aData.MoveType == 0 && bData.MoveType == 3) {
							continue;
						}
						if (aData.MoveType == 2 && bData.MoveType == 0 || aData.MoveType == 0 && bData.MoveType == 2) {
							continue;
						}
						if (aData.MoveType == 3 && bData.MoveType == 0) {
							if (aData.MoveDamage == 1 && agentAReg.Slot != agentBReg.Slot) {
								int dist = AIMath.GridDistance( agentAReg.PosX, agentAReg.PosY, agentAReg.Size, agentBReg.PosX, agentBReg.PosY, agentBReg.Size );
								if ( dist <= 0 && !agentAReg.OverlapIDs.Contains( agentBReg.AgentID ) ) {
									agentAReg.OverlapIDs.Add( agentBReg.AgentID );
								}
							}
							continue;
						}

						// Two spin bodies, or two static bodies, never push each other.
						if (aData.MoveType == 3 && bData.MoveType == 3 || aData.MoveType == 0 && bData.MoveType == 0) {
							continue;
						}

						// A spin body overlaps same-slot agents only when its TargetFriendly is 2,
						// and only agents whose MoveType is within its TargetType.
						if (aData.MoveType == 3 && agentAReg.Slot == agentBReg.Slot && agentAReg.Data.TargetFriendly != 2) {
							continue;
						}
						if (bData.MoveType == 3 && agentAReg.Slot == agentBReg.Slot && agentBReg.Data.TargetFriendly != 2) {
							continue;
						}
						if (aData.MoveType == 3 && aData.TargetType < bData.MoveType) {
							continue;
						}
						if (bData.MoveType == 3 && bData.TargetType < aData.MoveType) {
							continue;
						}
						if (aData.MoveType == 2 && bData.MoveType == 1) {
							continue;
						}
						if (aData.MoveType == 1 && bData.MoveType == 2) {
							continue;
						}
						if (agentAReg.ImmuneCount > 0 || agentBReg.ImmuneCount > 0) {
							continue;
						}
						FInt BWeight = FInt.Create((long)bData.Weight, true);

						FInt weightSumAbs, weightDiffAbs;
						// weightDiffAbs holds A's absolute weight and weightSumAbs holds B's; the
						// pair is skipped whenever A is heavier in absolute terms than B.
						weightDiffAbs.RawValue = Math.Abs(AWeight.RawValue);
						weightSumAbs.RawValue = Math.Abs(BWeight.RawValue);
						if (weightDiffAbs > weightSumAbs) {
							continue;
						}

						FInt BX = FInt.Create((long)agentBReg.PosX, true);
						FInt BY = FInt.Create((long)agentBReg.PosY, true);
						FInt distX = FInt.Create(AX.RawValue - BX.RawValue);
						FInt distY = FInt.Create(AY.RawValue - BY.RawValue);

						if (distX == FInt.ZeroF && distY == FInt.ZeroF) {
							continue;
						}

						// The contact size is normally the sum of both Sizes. When one side's
						// weight is in (0, 1] and the other is at least 3 in Size, only the bigger
						// body's Size counts. A same-slot building uses only its own Size.
						var size = agentAReg.Data.Size + bData.Size;
						if (aData.MoveType != 0 && aData.MoveType != 3) {
							if (AWeight > FInt.ZeroF && AWeight <= FInt.OneF && bData.Size >= pointThreshold) {
								size = bData.Size;
							}

							if (agentAReg.Data.Size >= pointThreshold && BWeight > FInt.ZeroF && BWeight <= FInt.OneF) {
								size = agentAReg.Data.Size;
							}
						}


						FInt sizeFinal = FInt.Create((long)size, true);
						if (bData.MoveType == 0 && agentAReg.Slot == agentBReg.Slot) {
							sizeFinal = FInt.Create((long)bData.Size, true);
						}

						// minDist is size * 1000 / 2, used for a cheap per-axis rejection. The
						// true contact test compares against minDist / 2, because minDistSq
						// divides by 4. For example, two Size 1 bodies give minDist 1000 and
						// overlap only when closer than 500.
						FInt minDist = sizeFinal * gridSize / half;

						if (Math.Abs(distX.RawValue) > minDist.RawValue || Math.Abs(distY.RawValue) > minDist.RawValue) {
							continue;
						}

						W.X = distX;
						W.Y = distY;

						FInt distSq = FIntVector2.LengthSquared(W);
						FInt minDistSq = (minDist * minDist) / quarterSquared;

						// A negative difference means the bodies overlap. radius, the square root
						// of its absolute value, grows with the overlap depth and becomes the push
						// speed.
						FInt radiusSq = distSq - minDistSq;
						if (radiusSq < FInt.ZeroF) {
							FInt radius = FPoint.Sqrt2(FPoint.Abs(radiusSq));
							FInt dist = FPoint.Sqrt2(distSq);

							W.X /= dist;
							W.Y /= dist;

							// The unit direction from B to A, divided by 16, gives the base push
							// for this pair.
							push.X = W.X / reduceBuffer;
							push.Y = W.Y / reduceBuffer;

							// Same-slot agents can shove a B that is itself moving and not
							// attacking. When shoving is not possible, or B is static, the push
							// may get a sideways component instead.
							bool canPush = AMoveLength.RawValue > 0 && aData.CanPush == 1 && !agentBReg.Attacking && agentBReg.ProgramIndex == 2 && agentAReg.Slot == agentBReg.Slot;
							if (bData.MoveType == 0 || !canPush) {
								if (bData.MoveType != 0 || agentAReg.Slot == agentBReg.Slot) {
									bool zeroV = false;
									// A standing A borrows the reverse of B's movement, so it can
									// still side-step around an agent walking into it. That
									// borrowed direction is cleared again afterwards.
									if (AMoveX.RawValue == 0 && AMoveY.RawValue == 0) {
										moveDir.X = FInt.Create(-agentBReg.MoveX, true);
										moveDir.Y = FInt.Create(-agentBReg.MoveY, true);
										zeroV = true;
									}

									FInt dir = FIntVector2.Dot(W, moveDir);
									// When the push points clearly against the direction of
									// travel, a perpendicular term is added so that the agent
									// slides around the body instead of straight back. The sign of
									// the cross product picks the side.
									if (dir.RawValue <= -3891) {
										FInt t = push.X;
										dir = moveDir.X * W.Y - moveDir.Y * W.X;
										if (dir <= FInt.ZeroF) {
											push.X += (-push.Y);
										} else {
											push.X += push.Y;
										}
										push.Y += t;

										if (zeroV) {
											moveDir.X.RawValue = moveDir.Y.RawValue = 0;
										}
									}
								}
							}


							FInt signB = FPoint.Sign(BWeight);

							int overlapsFromA = 0;

							// A is moved only if it is neither static nor a spin body and is not
							// stationary. Its share of the push is |B| / (|A| + |B|); for example,
							// weights 1 and 3 move A three quarters and B one quarter of the
							// scaled push.
							if (aData.MoveType != 3 && aData.MoveType != 0 && aData.Stationary == 0) {
								FInt deblockSpeed = radius;
								// A negative-weight B slows A's displacement by a factor clamped
								// to 50..100 and suspends A's river correction for 5 ticks.
								if (signB.RawValue < 0) {
									agentAReg.RiverSkipCount = 5;
									deblockSpeed = FInt.Create( (double)AIMath.IntPercent( AIMath.Clamp( INTERRUPT - weightDiffAbs, 50, INTERRUPT ).IntValue, deblockSpeed.IntValue ) );
								}

								int moveX = (signB * FPoint.Abs(push.X) * deblockSpeed * weightSumAbs / (weightDiffAbs + weightSumAbs)).IntValue;
								int moveY = (signB * FPoint.Abs(push.Y) * deblockSpeed * weightSumAbs / (weightDiffAbs + weightSumAbs)).IntValue;

								agentAReg.PosX = push.X < FInt.ZeroF ? agentAReg.PosX - moveX : agentAReg.PosX + moveX;
								agentAReg.PosY = push.Y < FInt.ZeroF ? agentAReg.PosY - moveY : agentAReg.PosY + moveY;

								// A's cached position is refreshed so later pairs in this loop
								// measure from where A now stands.
								AX = FInt.Create((long)agentAReg.PosX, true);
								AY = FInt.Create((long)agentAReg.PosY, true);

								agentBReg.OverlapIDs.Add(agentAReg.AgentID);
							}

							if (bData.MoveType != 3 && bData.MoveType != 0 && bData.Stationary == 0) {
								FInt deblockSpeed = radius;
								if (signA.RawValue < 0) {
									agentBReg.RiverSkipCount = 5;
									deblockSpeed = FInt.Create((double)AIMath.IntPercent(AIMath.Clamp(INTERRUPT - weightSumAbs, 50, INTERRUPT).IntValue, deblockSpeed.IntValue));
								}

								int moveX = (signA * FPoint.Abs(push.X) * deblockSpeed * weightDiffAbs / (weightDiffAbs + weightSumAbs)).IntValue;
								int moveY = (signA * FPoint.Abs(push.Y) * deblockSpeed * weightDiffAbs / (weightDiffAbs + weightSumAbs)).IntValue;

								// B moves in the opposite direction to A, scaled by A's weight
								// share.
								agentBReg.PosX = push.X < FInt.ZeroF ? agentBReg.PosX + moveX : agentBReg.PosX - moveX;
								agentBReg.PosY = push.Y < FInt.ZeroF ? agentBReg.PosY + moveY : agentBReg.PosY - moveY;

								agentAReg.OverlapIDs.Add(agentBReg.AgentID);

							}

							int overlapCheck = agentAReg.GetRadius() / 2;
							if (overlapsFromA >= overlapCheck) {
								agentAReg.NewTargetFlag = true;
							}
						}
					}

					#region check edge cases
					// River correction is skipped while a push from a negative-weight body or a
					// knockback is still counting down; otherwise the agent is pushed out of the
					// river.
					if (agentAReg.RiverSkipCount <= 0 && agentAReg.KnockbackCount <= 0) {
						CheckRiverOverlap(agentAReg);
					} else {
						agentAReg.RiverSkipCount--;
					}

					ClampInBounds(agentAReg);
					#endregion

					#region max overlap fix
					// When pushes have moved the agent, the total step measured from its position
					// before this tick's move is stretched back to the full move length if it got
					// shorter. For example, a move of (0,100) pushed by (30,-40) gives (30,60),
					// about 67 long, which is rescaled to about (45,89).
					if (AMoveLength.RawValue > 0) {
						if (oldX != agentAReg.PosX || oldY != agentAReg.PosY) {
							var oldPosX = oldX - agentAReg.MoveX;
							var oldPosY = oldY - agentAReg.MoveY;
							var deltaV = new FIntVector2(agentAReg.PosX - oldPosX, agentAReg.PosY - oldPosY);
							if(FIntVector2.Length(deltaV).RawValue <= AMoveLength.RawValue) {
								deltaV.Normalize();
								deltaV.X *= AMoveLength;
								deltaV.Y *= AMoveLength;

								agentAReg.PosX = oldPosX + deltaV.X.IntValue;
								agentAReg.PosY = oldPosY + deltaV.Y.IntValue;
							}
						}
					}
					#endregion

					// The net shift caused by overlap resolution this tick is stored for other
					// code and for profiler dumps.
					if (oldX != agentAReg.PosX || oldY != agentAReg.PosY) {
						agentAReg.OverlapX = agentAReg.PosX - oldX;
						agentAReg.OverlapY = agentAReg.PosY - oldY;
					}
				}
			}
		}
		#endregion

		#region AIAgent Helper Functions
		/// <summary>
		/// Scans every list of the given dictionary for a use-card command with the same ActionID.
		/// An empty or null ID never counts as a duplicate.
		/// </summary>
		public bool IsDuplicateCommand (string actionID, Dictionary<int, List<BaseAISystemCommand>> commDict) {
			if (!string.IsNullOrEmpty(actionID)) {
				foreach (KeyValuePair<int, List<BaseAISystemCommand>> delayedCommandsKvp in commDict) {
					List<BaseAISystemCommand> commands = delayedCommandsKvp.Value;
					foreach (BaseAISystemCommand command in commands) {
						UseCardAISystemCommand useCardCommand = command as UseCardAISystemCommand;
						if (useCardCommand != null && useCardCommand.ActionID == actionID) {
							return true;
						}
					}
				}
			}
			return false;
		}

		public bool IsDuplicateCommand(string actionID) {
			if (IsDuplicateCommand(actionID, commandsDictionary) || IsDuplicateCommand(actionID, delayedCommandsDictionary)) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Rejects a use-card command whose ActionID is already in either queue, reporting false
		/// through SuccessCallback. It then files the command under its tick for promotion by Tick.
		/// </summary>
		public void AddAISystemDelayedCommand (BaseAISystemCommand command) {
			UseCardAISystemCommand useCardCommand = command as UseCardAISystemCommand;
			if ( useCardCommand != null ) {
				if ( IsDuplicateCommand( useCardCommand.ActionID ) ) {
					if ( command.SuccessCallback != null ) {
						command.SuccessCallback( false );
					}
					return;
				}
			}

			if (!delayedCommandsDictionary.ContainsKey(command.Tick)) {
				delayedCommandsDictionary[command.Tick] = new List<BaseAISystemCommand>();
			}

			delayedCommandsDictionary[command.Tick].Add(command);
		}

		public void AddAISystemCommand (BaseAISystemCommand command) {
			UseCardAISystemCommand useCardCommand = command as UseCardAISystemCommand;
			if (useCardCommand != null) {
				// Only the live queue is checked here: a delayed command being promoted is still
				// in delayedCommandsDictionary, and checking that dictionary would match the
				// command against itself.
				if (IsDuplicateCommand(useCardCommand.ActionID, commandsDictionary)) {
					if (command.SuccessCallback != null) {
						command.SuccessCallback(false);
					}
					return;
				}
			}
						
			bool ok = PreEnqueueCommandProcessing(command);
			if (!ok) {
				if (command.SuccessCallback != null) {
					command.SuccessCallback(false);
				}
				return;
			}

			if (!commandsDictionary.ContainsKey(command.Tick)) {
				commandsDictionary[command.Tick] = new List<BaseAISystemCommand>();
			}

			// Accepted commands get AddedForExecute before they are added to the queue; a rejected
			// command only gets SuccessCallback(false).
			command.AddedForExecute();
			
			commandsDictionary[command.Tick].Add(command);

			if (command.OnEnqueueEvents != null) {
				for (int i=0; i<command.OnEnqueueEvents.Count; i++) {
					AIEventManager.Instance.Post(command.OnEnqueueEvents[i]);
				}
			}
		}

        #region ENERGY

        /// <summary>
        /// Adds one energy, clamped at _maxMana; for example, with a maximum of 10, an energy of 10
        /// stays at 10.
        /// </summary>
        public void GainEnergy (int slot) {
			int team = SlotToTeam(slot);

			if (team == 0) {
				_state.player.energy = Math.Min(_state.player.energy + 1, _maxMana);
			}
			else {
				_state.opponent.energy = Math.Min(_state.opponent.energy + 1, _maxMana);
			}

			manaChanged = true;
		}


		/// <summary>
		/// Walks the pending transform configs from newest to oldest. The first one whose
		/// RunAndValidate succeeds is removed and ends the scan, so at most one config completes
		/// per tick.
		/// </summary>
		public void RunTransformConfig () {
			AIRegisters targReg = null;
			if (_transformConfig != null && _transformConfig.Count > 0) {
				for (int i = _transformConfig.Count - 1; i >= 0; i--) {
					if (_transformConfig[i].RunAndValidate(out targReg)) {
						_transformConfig.RemoveAt(i);
						break;
					}
				}
			}
		}

		public void AddTransformConfig (AIConfig_Transform config) {
			_transformConfig.Add(config);
		}
		#endregion

		/// <summary>
		/// Registers each new agent under an ID of AgentIndex, an underscore and the action ID; for
		/// example, AgentIndex 7 with action "abc" gives "7_abc", and an empty action gives "7_7".
		/// Horde agents that need it are then linked to the agent with the same UseCardID and the
		/// previous HordeIndex.
		/// </summary>
		public void CreateAgent (List<AIAgent> agents, int team, string actionId, AIRegisters parent = null) {
			for (int i=0; i<agents.Count; i++) {
				RegisterAgent(agents[i], string.Format("{0}_{1}", AgentIndex, (string.IsNullOrEmpty(actionId) ? AgentIndex.ToString() : actionId)), parent);
				if (agents[i].Registers.Data.ScanPreviousHordeAgentAttack == 1) {
					foreach (KeyValuePair<string, AIAgent> kvp in Agents) {
						AIAgent currentAgent = kvp.Value;
						if (currentAgent.UseCardID == agents[i].UseCardID && currentAgent.HordeIndex == agents[i].HordeIndex - 1) {
							agents[i].Registers.PreviousHordeAgentID = currentAgent.AgentID;
						}
					}
				}
			}
		}

		/// <summary>
		/// Dictionary.Add throws on a duplicate key, so every agent must get a unique ID.
		/// AgentIndex advances for each agent, so agents of one batch get consecutive indices.
		/// </summary>
		void RegisterAgent(AIAgent agent, string actionId, AIRegisters parent = null) {
			Agents.Add(actionId, agent);
			agent.AgentID = actionId;
			agent.Registers.AgentIndex = AgentIndex;
			AgentIndex++;

			// Register Agent Relationship
			if (parent != null) {
				agent.Registers.LinkedParentAgentID = parent.AgentID;

				if (parent.LinkedAgentIDs == null) {
					parent.LinkedAgentIDs = new List<string>();
				}

				parent.LinkedAgentIDs.Add(agent.Registers.AgentID);
			}
		}

		#region New Towers

		/// <summary>
		/// Each team's towers in registration order. OnAIEvent uses index 0 as the team's
		/// special-activation target, and GetClosestObjectiveAndDistance searches these lists.
		/// </summary>
		private List<AIAgent> _playerTowers = new List<AIAgent>(3);
		private List<AIAgent> _opponentTowers = new List<AIAgent>(3);

		/// <summary>
		/// Marks each tower's grid cell as occupied and files the tower under its team.
		/// </summary>
		public void RegisterTowerAgents (List<AIAgent> towers) {
			for (int i = 0; i < towers.Count; i++) {
				IntVector2 gridPos = AIWorld.GridToSnap(towers[i].Registers.GetPosition());
				AIWorld.Instance.AddBuildingToOccupied(gridPos);

				if (SlotToTeam(towers[i].Registers.Slot) == 0) {
					_playerTowers.Add(towers[i]);
				}
				else {
					_opponentTowers.Add(towers[i]);
				}
			}
		}

		public class TowerAgents {
			public AIAgent MainTower;
			public List<AIAgent> SideTowers;
		}
		#endregion

		/// <summary>
		/// Orders that lack a source or target are ignored. An order from a non-spell source whose
		/// KillFrame falls before the order's tick is dropped, so its damage never lands. Accepted
		/// orders are stored and then RegisterDamage is called on them.
		/// </summary>
		public void RegisterDamageOrder (AIDamageOrder damageOrder) {
			if (damageOrder.Target == null || damageOrder.Source == null) {
				return;
			}

			//Defensive - Do not register projectile damage from a Troop Unit that is killed before projectiles arrive
			if (damageOrder.Source.Data.MoveType < 3
				&& damageOrder.Source.KillFrame > 0
				&& damageOrder.Source.KillFrame < damageOrder.Tick) {
				return;
			}

			_damageOrders.Add(damageOrder);

			damageOrder.RegisterDamage();
		}

		/// <summary>
		/// Returns null for a null, empty or unknown ID instead of throwing.
		/// </summary>
		public AIRegisters GetAgentRegFromID(string id) {
			AIAgent agent = GetAgentFromID(id);
			if (agent == null) {
				return null;
			}
			return agent.Registers;
		}

		public AIAgent GetAgentFromID(string id) {
			if (string.IsNullOrEmpty(id)) {
				return null;
			}
			if (!Agents.ContainsKey(id)) {
				return null;
			}
			return Agents[id];
		}

		/// <summary>
		/// Stops ticking, clears the static Instance, which makes SlotToTeam treat slot and team as
		/// equal from then on, and cleans up the event manager and world singletons.
		/// </summary>
		public void CleanUp() {
			ShouldTick = false;

			Instance = null;
			AIEventManager.Instance.UnRegisterForAllEvents(this);
			AIEventManager.Instance.CleanUp();

			AIWorld.Instance.CleanUp();
		}
        #endregion

        #region REPLAY CODE

        public List<BaseAISystemCommand> GetSerializedCommands () {
			// In the order they run, not the order they reached this end, so both ends record alike.
			return serializedCommands.OrderBy(c => c.Tick).ThenBy(c => c.SortIndex).ToList();
		}
        #endregion

        #region Special

        /// <summary>
        /// specialCooldown counts up once per tick and is compared with specialCooldownFrames
        /// divided by 33 in integer maths; for example, 20000 gives a threshold of 606, so the
        /// special is available from a count of 607.
        /// </summary>
        public bool SpecialIsAvailable (int slot) {
			int team = SlotToTeam(slot);

			if (team == 0) {
				return _state.player.specialCooldown > _state.player.specialCooldownFrames / 33;
			}
			else {
				return _state.opponent.specialCooldown > _state.opponent.specialCooldownFrames / 33;
			}
		}

		#endregion

		/// <summary>
		/// Returns 0 if enough available energy is already there. Otherwise it counts ticks until
		/// the missing amount has been generated, taking off the part of the interval already
		/// elapsed. For example, with interval 60 at tick 130, available 3 and amount 5: 2 * 60 -
		/// (130 - 120) = 110, which lands on tick 240. With actual set, reservations are ignored.
		/// </summary>
		public int GetTicksUntilEnoughEnergy (int slot, int amount, bool actual = false) {
			if (CurrentState.GetAIPlayerForSlot(slot).AvailableEnergy >= amount) {
				return 0;
			}

			int energy;
			if (actual) {
				energy = amount - CurrentState.GetAIPlayerForSlot(slot).energy;
			} else {
				energy = amount - CurrentState.GetAIPlayerForSlot(slot).AvailableEnergy;
			}

			int ticksNextTicked = energy * CurrentState.ManaGenerationInterval;
			int invalidCurrentTicks = _totalFixedUpdateCount - (((_totalFixedUpdateCount / CurrentState.ManaGenerationInterval) * CurrentState.ManaGenerationInterval));
			int ticks = ticksNextTicked - invalidCurrentTicks;
			return ticks;
		}

		/// <summary>
		/// Reserves energy for a pending play so AvailableEnergy drops before the real spend. Only
		/// team 0 keeps reservations, and sandbox mode keeps none.
		/// </summary>
		public void RegisterSpendEnergy (int slot, int amount) {
			if (_isSandboxMode) {
				return;
			}

			int team = SlotToTeam(slot);

			if (team == 0) {
				_state.player.spentEnergy += amount;
			}

			manaChanged = true;
		}

		/// <summary>
		/// Checks total energy, not AvailableEnergy. For team 0 it also releases up to the same
		/// amount of reservation, never below zero, so a play reserved earlier is not counted
		/// twice. It returns false and changes nothing when energy is short.
		/// </summary>
		public bool SpendEnergy(int slot, int amount) {
			int team = SlotToTeam(slot);

			if (team == 0) {
				if (_state.player.energy < amount) {
					return false;
				}
				if (_state.player.spentEnergy > 0) {
					_state.player.spentEnergy -= amount;
					if (_state.player.spentEnergy < 0) {
						_state.player.spentEnergy = 0;
					}
				}
				_state.player.energy -= amount;
			}
			else {
				if (_state.opponent.energy < amount) {
					return false;
				}
				_state.opponent.energy -= amount;
			}
			manaChanged = true;
			return true;
		}

		/// <summary>
		/// Releases a team 0 reservation without adding energy, clamping at zero.
		/// </summary>
		public void RefundEnergy (int slot, int amount) {
			if (_isSandboxMode) {
				return;
			}

			int team = SlotToTeam(slot);

			if (team == 0) {
				_state.player.spentEnergy -= amount;
				if (_state.player.spentEnergy < 0) {
					_state.player.spentEnergy = 0;
				}
			}

			manaChanged = true;
		}

		public int GetAvailableEnergy (int slot) {
			int team = SlotToTeam(slot);

			if (team == 0) {
				return _state.player.AvailableEnergy;
			} else {
				return _state.opponent.AvailableEnergy;
			}
		}

		public int GetEnergy (int slot) {
			int team = SlotToTeam(slot);
			if (team == 0) {
				return _state.player.energy;
			}
			else {
				return _state.opponent.energy;
			}
		}

		#region Cooldown Methods
		/// <summary>
		/// The provider's cooldown is in milliseconds; for example, 1500 becomes 1.5 s and 45
		/// ticks. If the slot's cooldown is idle, the card loads at once through config.LoadCard
		/// and no use is queued. Otherwise the use is queued and the cooldown grows by another
		/// interval.
		/// </summary>
		public void StartUseCardCooldown (int slot, AIConfig_UseCard config) {
			int team = SlotToTeam(slot);
			float cooldownSec = _gameDataProvider.GetUseCardCooldown();
			cooldownSec = cooldownSec / 1000;
			int cooldown = (int)(cooldownSec * 30);
			config.CooldownSeconds = cooldownSec;
			config.Team = team;

			if (team == 0) {
				_state.player.useCount++;
				if (_state.player.cooldown == 0) {
					_state.player.useCount--;
					config.LoadCard = true;
				}
				_state.player.cooldown += cooldown;
			}
			else {
				_state.opponent.useCount++;
				if (_state.opponent.cooldown == 0) {
					_state.opponent.useCount--;
					config.LoadCard = true;
				}
				_state.opponent.cooldown += cooldown;
			}
			AIEvent cardEvent = new AIEvent(null, AIEvent.AIEventTypes.CARD_USED, config);
			AIEventManager.Instance.Post(cardEvent);
		}

		void CountUseCardCooldown() {
			// The same cooldown in whole ticks. It is a modulo divisor below, so the provider
			// value must be at least 34 ms to give a nonzero result.
			int cooldown = _gameDataProvider.GetUseCardCooldown() * FRAMES_PER_SECOND / 1000;
			if (_state.player.cooldown > 0) {
				_state.player.cooldown--;
				// Each time the remaining cooldown falls to a multiple of one interval, one queued
				// use reloads; for example, with 45-tick intervals, a second queued use loads when
				// 45 ticks remain. The CARD_LOAD argument is the team.
				if (_state.player.cooldown % cooldown == 0 && _state.player.useCount > 0) {
					_state.player.useCount--;
					AIEvent queueEvent = new AIEvent(null, AIEvent.AIEventTypes.CARD_LOAD, 0);
					AIEventManager.Instance.Post(queueEvent);
				}
			}

			if (_state.opponent.cooldown > 0) {
				_state.opponent.cooldown--;
				if (_state.opponent.cooldown % cooldown == 0 && _state.opponent.useCount > 0) {
					_state.opponent.useCount--;

					AIEvent queueEvent = new AIEvent(null, AIEvent.AIEventTypes.CARD_LOAD, 1);
					AIEventManager.Instance.Post(queueEvent);
				}
			}
		}

		/// <summary>
		/// Both sides' special counters grow one per tick without limit.
		/// </summary>
		void CountSpecialCooldown () {
			_state.player.specialCooldown++;
			_state.opponent.specialCooldown++;
		}
		#endregion

		#region ADD COMMAND
		/// <summary>
		/// While commands are not being replayed through the delayed path, use-card, create-tower
		/// and emote commands are stamped with their full type name and recorded for replay.
		/// GetDeserializedCommand relies on that name. It currently accepts every command.
		/// </summary>
		bool PreEnqueueCommandProcessing (BaseAISystemCommand command) {
			var commType = command.GetType();

			if (!addDelayed) {
				if (commType == typeof(UseCardAISystemCommand) || commType == typeof(CreateTowerAISystemCommand) || commType == typeof(PlayEmoteAISystemCommand)) {
					command.TypeName = commType.ToString();
					serializedCommands.Add(command);
					NotifyCommandToProfiler(command);
				}
			}
			return true;
		}
        #endregion

        #region Layouts
        /// <summary>
        /// With no ID, the layout is a single offset at the origin. Otherwise the provider's layout
        /// is used, mirrored for team 1, and AILayouts.GetLayout handles IDs the provider has no
        /// points for.
        /// </summary>
        public List<IntVector2> GetLayout (string id, int x, int y, int slot) {
			if (string.IsNullOrEmpty(id)) {
				return AILayouts.ApplyLayout(x, y, new List<IntVector2>() { new IntVector2() });
			}

			
			List<IntVector2> layout = GameDataProvider.GetAILayout(id);
			if (layout.Count == 0) {
				return AILayouts.GetLayout(id, x, y, slot);
			}

			if (SlotToTeam(slot) == 1) {
				layout = AILayouts.FlipLayout(layout);
			}

			return AILayouts.ApplyLayout(x, y, layout);
		}
		#endregion

		public int GetPlayerCooldownFrames () {
			return _state.player.cooldown;
		}

		#region GEN AI HELPER METHODS
		/// <summary>
		/// True only for an existing agent whose registers are Active; destroyed agents stay in
		/// Agents for a while and are rejected here.
		/// </summary>
		public bool IsValidAgentID(string id) {
			if (string.IsNullOrEmpty(id)) {
				return false;
			}
			if (!Agents.ContainsKey(id)) {
				return false;
			}
			if (Agents[id].Registers.Active) {
				return true;
			}

			return false;
		}
		#endregion

		#region OPTIMIZE HELPERS
		/// <summary>
		/// Searches from newest to oldest, so the most recent order from the source wins; an empty
		/// targetID matches any target.
		/// </summary>
		public AIDamageOrder FindDamageOrder (string sourceID, string targetID = "") {
			//walk backwards
			for (int i = _damageOrders.Count - 1; i >= 0; i--) {
				if (_damageOrders[i].SourceID == sourceID) {
					if (string.IsNullOrEmpty(targetID) || _damageOrders[i].TargetID == targetID) {
						return _damageOrders[i];
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Unlike GetAgentFromID there is no null guard, and Dictionary.ContainsKey throws on a
		/// null key, so callers must pass a real ID.
		/// </summary>
		public AIRegisters FindRegisterByID(string agentID) {
			if (Agents.ContainsKey(agentID)) {
				return Agents[agentID].Registers;
			}

			return null;
		}

		/// <summary>
		/// Cancels only unexecuted orders whose projectile has not launched yet, meaning Tick -
		/// ProjectileTick is still after the current tick. For example, with Tick 100 and
		/// ProjectileTick 20, the order can be cancelled only before tick 80. Reverted orders are
		/// removed in LateTick.
		/// </summary>
		public void RemoveDamagerOrdersBy(string sourceID) {
			for (int i =0; i < _damageOrders.Count; i++) {
				if (_damageOrders[i].WasExecuted) {
					continue;
				}

				if (_damageOrders[i].Tick - _damageOrders[i].ProjectileTick <= _totalFixedUpdateCount) {
					continue;
				}

				if (_damageOrders[i].SourceID == sourceID) {
					_damageOrders[i].RevertDamage();
					_damageOrders[i].ForceRemove = true;
				}
			}
		}
		#endregion

		public static List<string> LayoutToKeyList(List<IntVector2> layout) {
			List<string> keyLayout = new List<string>();
			for (int i = 0; i < layout.Count; i++) {
				IntVector2 item = layout[i];
				keyLayout.Add(item.ToString());
			}
			return keyLayout;
		}

		/// <summary>
		/// Mirrors a position for any slot other than the local one, so positions given from the
		/// other side's view land in this side's coordinates.
		/// </summary>
		public IntVector2 GetInversePosition (IntVector2 origin, int slot) {
			if (Instance.LocalPriority != slot) {
				origin.X = GetInverseX(origin.X);
				origin.Y = GetInverseY(origin.Y);
			}

			return origin;
		}

		/// <summary>
		/// The mirror spans 0..18000 on X and 0..32000 on Y, the same bounds as
		/// KDTreeGetMaxBoundingBox.
		/// </summary>
		public static int GetInverseX (int x) {
			return 18000 - x;
		}

		public static int GetInverseY (int y) {
			return 32000 - y;
		}

		/// <summary>
		/// The inverse of SlotToTeam; for example, with LocalPriority 1, team 0 maps to slot 1 and
		/// team 1 to slot 0.
		/// </summary>
		public static int TeamToSlot (int team) {
			if (Instance == null) {
				return team;
			}
			int myCurrentSlot = Instance.LocalPriority;
			if (team == 0) {
				return myCurrentSlot;
			} else {
				return 1 - myCurrentSlot;
			}
		}

		/// <summary>
		/// Any slot other than LocalPriority is team 1, including values outside 0 and 1.
		/// </summary>
		public static int SlotToTeam (int slot) {
			if (Instance == null) {
				return slot;
			}
			int myCurrentSlot = Instance.LocalPriority;
			if (myCurrentSlot == slot) {
				//My team
				return 0;
			} else {
				//Not my team
				return 1;
			}
		}
		#region Serialized Restore
		/// <summary>
		/// Replays recorded commands in SortIndex order, binding each to this system. Entries that
		/// are not one of the three known command types are dropped. Commands go through the
		/// delayed or live queue according to addDelayed.
		/// </summary>
		public void LoadSerializedCommands (List<BaseAISystemCommand> storedSerializedCommands) {
			storedSerializedCommands = storedSerializedCommands.OrderBy(c => c.SortIndex).ToList();
			for (int i=0; i<storedSerializedCommands.Count; i++) {
				BaseAISystemCommand command = storedSerializedCommands[i];
				var derivedCommand = CastToDerivedCommand(command);
				if (derivedCommand != null) {
					derivedCommand._aiSystem = this;
					
					if (addDelayed) { 
						AddAISystemDelayedCommand(derivedCommand);
					}
					else {
						AddAISystemCommand(derivedCommand);
					}
				}
			}
		}
		#endregion

		#region LOG AND PROFILING (TELEMETRY)
		/// <summary>
		/// For every profiler that wants this tick, it serializes agents, state, AgentIndex and
		/// tick to JSON, without damage orders, and builds a per-agent register dump. Each agent in
		/// the dump starts with "*" and is ordered by AgentIndex so both ends produce comparable
		/// text. The overall log and this tick's log are joined into a single entry.
		/// </summary>
		public void SnapshotAISystemProfile() {
			foreach (IAISystemProfiler profiler in aiSystemProfilers) {
				if (!profiler.ShouldTakeSnapshot(TotalTicks)) {
					continue;
				}

				AISystemSnapshot snapshot = new AISystemSnapshot() {
					agents = Agents,
					state = _state,
					agentIndex = AgentIndex,
					totalFixedUpdateCount = _totalFixedUpdateCount,
				};

				string serializedSnapshot = JsonConvert.SerializeObject(snapshot);
				List<AIAgent> sortedAgents = Agents.Values.ToList();
				sortedAgents.Sort(delegate(AIAgent x, AIAgent y) { return x.Registers.AgentIndex.CompareTo(y.Registers.AgentIndex); });

				List<string> agentInfo = new List<string>();
				foreach (var agent in sortedAgents) {
					agentInfo.Add("*");
					agentInfo.Add(agent.AgentID.ToString());
					agentInfo.Add(agent.Registers.Slot.ToString());
					agentInfo.Add(agent.Registers.Objective.ToString());
					agentInfo.Add(agent.Registers.TargetID.ToString());
					agentInfo.Add(agent.Registers.TargetDistance.ToString());
					agentInfo.Add(agent.Registers.Health.ToString());
					agentInfo.Add(agent.Registers.RegisteredHealth.ToString());
					agentInfo.Add(agent.Registers.PosX.ToString());
					agentInfo.Add(agent.Registers.PosY.ToString());
					agentInfo.Add(agent.Registers.MoveX.ToString());
					agentInfo.Add(agent.Registers.MoveY.ToString());
					agentInfo.Add(agent.Registers.OverlapX.ToString());
					agentInfo.Add(agent.Registers.OverlapY.ToString());
					agentInfo.Add(agent.Registers.RechargeTime.ToString());
					agentInfo.Add(agent.Registers.LifetimeCount.ToString());
					agentInfo.Add(agent.Registers.Charge.ToString());
					agentInfo.Add(agent.Registers.Combo.ToString());
					agentInfo.Add(agent.Registers.PC.ToString());
					agentInfo.Add(agent.Registers.Subroutine.ToString());
					agentInfo.Add(agent.Registers.Timer.ToString());
					agentInfo.Add(agent.Registers.CommandLog.ToString());
					agentInfo.Add(agent.Registers.ProgramIndex.ToString());
					agentInfo.Add(agent.Registers.NewTargetFlag.ToString());
					agentInfo.Add(agent.Registers.Attacking.ToString());
					agentInfo.Add(agent.Registers.Destroy.ToString());
				}

				List<string> logs = new List<string>(_overallSimLogs);
				logs.AddRange(_currentTickLogs);

				AISystemSnapshotDescription snapshotDescription = new AISystemSnapshotDescription() {
					snapshotHash = serializedSnapshot.GetHashCode(),
					tick = TotalTicks,
					serializedSnapshot = serializedSnapshot,
					snapshotMD5 = string.Join(";", agentInfo.ToArray()),
					logs = new List<string>() { string.Join(";", logs.ToArray()) },
				};

				profiler.PublishSnapshot(snapshotDescription, TotalTicks);
			}
		}

		/// <summary>
		/// The snapshot references the live Agents, State and damage-order list, so later ticks
		/// change what it shows unless it is serialized right away, as SnapshotAISystemStateJson
		/// does.
		/// </summary>
		public AISystemSnapshot CreateSnapshot () {
			return new AISystemSnapshot() {
				agentIndex = AgentIndex,
				totalFixedUpdateCount = _totalFixedUpdateCount,
				state = _state,
				damageOrders = DamageOrders,
				agents = Agents,
			};
		}

		public AISystemSnapshot SnapshotAISystemState () {
			AISystemSnapshot snapshot = CreateSnapshot();
			return snapshot;
		}

		public string SnapshotAISystemStateJson () {
			AISystemSnapshot snapshot = CreateSnapshot();
			return JsonConvert.SerializeObject(snapshot);
		}

		public void RestoreAISystemState (string json) {
			AISystemSnapshot snapshot = JsonConvert.DeserializeObject<AISystemSnapshot>(json);
			RestoreAISystemState(snapshot);
		}

		/// <summary>
		/// Rewinds or jumps the simulation to a snapshot. State is repopulated in place and
		/// loadouts restored. Use-card commands from the restored tick onward are re-armed, and
		/// building occupancy is cleared and rebuilt. Damage orders are replaced, and every agent
		/// is rebuilt with fresh Data, tower lists and a new AIProgram. The snapshot must carry
		/// damageOrders, which CreateSnapshot includes but the profiler snapshot does not.
		/// </summary>
		public void RestoreAISystemState (AISystemSnapshot snapshot) {
			if (snapshot == null) {
				return;
			}

			// These diagnostic strings are kept across PopulateObject so they keep their history.
			// A "<R>" marker is then appended, followed by an entry such as "500[>420]," for a
			// jump from tick 500 to tick 420.
			string RestoreSimTicks = _state.RestoreSimTicks;
			string LateUseCardCommandIds = _state.LateUseCardCommandIds;
			string MissedUseCardCommandIds = _state.MissedUseCardCommandIds;

			string statesJson = JsonConvert.SerializeObject(snapshot.state);


			JsonConvert.PopulateObject(statesJson, _state);
			_state.player.cardLoadout.RestoreLoadout();
			_state.opponent.cardLoadout.RestoreLoadout();

			AgentIndex = snapshot.agentIndex;

			_state.RestoreSimTicks = RestoreSimTicks + "<R>";
			_state.LateUseCardCommandIds = LateUseCardCommandIds + "<R>";
			_state.MissedUseCardCommandIds = MissedUseCardCommandIds + "<R>";

			var currentStateRestoreSimTicks = CurrentState;
			var str = currentStateRestoreSimTicks.RestoreSimTicks;
			currentStateRestoreSimTicks.RestoreSimTicks = str + TotalTicks + "[>" + snapshot.totalFixedUpdateCount + "],";

			#region Reset Simulation Vars
			// Going back in time revives a simulation that had stopped or finished.
			if (snapshot.totalFixedUpdateCount < _totalFixedUpdateCount) {
				ShouldTick = true;
				MatchOver = false;
			}
			#endregion

			_totalFixedUpdateCount = snapshot.totalFixedUpdateCount;

			#region ResetCardUsage
			foreach (KeyValuePair<int, List<BaseAISystemCommand>> commandsDict in commandsDictionary) {
				List<BaseAISystemCommand> commands = commandsDict.Value;

				for (int j = commands.Count - 1; j >= 0; j--) {
					UseCardAISystemCommand uc = commands[j] as UseCardAISystemCommand;
					// Use-card commands scheduled at or after the restored tick are marked
					// unexecuted again so they run once more; commands of other types keep their
					// flag.
					if (uc != null && commands[j].Tick >= _totalFixedUpdateCount) {
						commands[j].AlreadyExecuted = false;
					}
				}
			}
            #endregion

            #region Clear Agents

            foreach (var kv in Agents) {
				var agent = kv.Value;
				var reg = agent.Registers;

				// Occupancy is cleared for every current agent before the agent list is replaced;
				// static agents from the snapshot are marked again below.
				AIWorld.Instance.RemoveBuildingFromOccupied(AIWorld.GridToSnap(reg.GetPosition()));
			}
            #endregion

            #region Restore DamageOrders
            _damageOrders.Clear();
			for (int i=0; i < snapshot.damageOrders.Count; i++) {
                _damageOrders.Add(snapshot.damageOrders[i]);
			}
			#endregion

			#region Restore Agents
			_playerTowers.Clear();
			_opponentTowers.Clear();
			Agents.Clear();


			foreach (var kv in snapshot.agents) {
				var agent = kv.Value;
				var agentReg = agent.Registers;

                #region CreateAgent
                // Agent Data is rebuilt from game data by DataID, CardID and Level.
                // OriginalRegisters get the same treatment, so both sets of registers point at
                // current stats.
                var unit = GameDataProvider.GetUnitModel(agentReg.DataID);
				AgentData agentData = AgentData.CreateAgent(agentReg.CardID, agentReg.Level, unit.StatsJSON);

				
				agent.Registers = kv.Value.Registers;//restore registers as ref
				agent.Registers.Data = agentData;

                // Agents with a positive objective are towers and are put back into the team tower
                // lists, which RegisterTowerAgents would otherwise have filled.
                if (agentReg.Objective > 0) {
                    if (AISystem.SlotToTeam(agentReg.Slot) == 0) {
						_playerTowers.Add(agent);
					}
					else {
						_opponentTowers.Add(agent);
					}
                }

                if (agentReg.OriginalRegisters != null) {
                    unit = GameDataProvider.GetUnitModel(agentReg.OriginalRegisters.DataID);
                    agentData = AgentData.CreateAgent(agentReg.OriginalRegisters.CardID, agentReg.OriginalRegisters.Level, unit.StatsJSON);
                    agentReg.OriginalRegisters.Data = agentData;
                }

                if (agentReg.Data.MoveType == 0) {
					AIWorld.Instance.AddBuildingToOccupied(AIWorld.GridToSnap(agentReg.GetPosition()));
				}
                #endregion

                #region  RegisterAgents
                Agents.Add(agent.AgentID, agent);
				agent.AIProg = new AIProgram();
				agent.AIProg.Load(agent.Registers);

				#region Load Registers
				var restore_event = new AIEvent( agent, AIEvent.AIEventTypes.RESTORE_ACTOR, agentData);
				AIEventManager.Instance.Post( restore_event );
                #endregion

                #endregion
            }

			#endregion
		}

		private void NotifyCommandToProfiler(BaseAISystemCommand command) {
			foreach (IAISystemProfiler profiler in aiSystemProfilers) {
				profiler.CommandAdded(command);
			}
		}

		/// <summary>
		/// Ignores a profiler that is already registered, so it is never called twice per tick.
		/// </summary>
		public void RegisterProfiler (IAISystemProfiler profiler) {
			if (!aiSystemProfilers.Contains(profiler)) {
				aiSystemProfilers.Add(profiler);
			}
		}

		public void UnRegisterProfiler (IAISystemProfiler profiler) {
			if (aiSystemProfilers.Contains(profiler)) {
				aiSystemProfilers.Remove(profiler);
			}
		}

		public bool IsProfilerRegistered (IAISystemProfiler profiler) {
			return (aiSystemProfilers.Contains(profiler));
		}

		#region Debug Logs

		/// <summary>
		/// Drops the oldest line once the buffer holds more than KNOCKBACK_ROLLOFF line breaks.
		/// Because this runs before each append, an agent's log settles at 11 lines.
		/// </summary>
		private void TrimAILog(AIRegisters reg) {
			if (_aiLogs.ContainsKey(reg.AgentID)) {
				if (_aiLogs[reg.AgentID].ToString().Count(x => x == '\n') > AISystem.KNOCKBACK_ROLLOFF) {
					_aiLogs[reg.AgentID].Remove(0, Convert.ToString(_aiLogs[reg.AgentID]).Split('\n').FirstOrDefault().Length + 1);
				}
			}
		}

		public Dictionary<string, StringBuilder> _aiLogs = new Dictionary<string, StringBuilder>();

		/// <summary>
		/// The Conditional attribute removes calls unless AILOG is defined. When compiled in, only
		/// the agent named by AILoggerAgentID is logged, one comma-separated row per call: tick,
		/// position, health, movement, then the extra values, with AIRegisters arguments written as
		/// their AgentID.
		/// </summary>
		[Conditional("AILOG")]
		public void AddAILog(AIRegisters reg, params object[] logs) {
			if (!AILoggerEnabled) {
				return;
			}
			if (string.IsNullOrEmpty(AILoggerAgentID) || ( this.AILoggerAgentID != reg.AgentID)) {
				return;
			}

			TrimAILog(reg);
			
			if (!_aiLogs.ContainsKey(reg.AgentID)) {
				_aiLogs.Add(reg.AgentID, new StringBuilder());
			}
			_aiLogs[reg.AgentID].Append(reg.LastTick).Append(",");
			_aiLogs[reg.AgentID].Append(reg.PosX).Append(",");
			_aiLogs[reg.AgentID].Append(reg.PosY).Append(",");

			_aiLogs[reg.AgentID].Append(reg.Health).Append(",");
			_aiLogs[reg.AgentID].Append(reg.MoveX).Append(",");
			_aiLogs[reg.AgentID].Append(reg.MoveY).Append(",");
			foreach (var log in logs) {
				if (log.GetType() == typeof(AIRegisters)) {
					AIRegisters logRegisters = log as AIRegisters;
					_aiLogs[reg.AgentID].Append(logRegisters.AgentID).Append(",");
				} else {
					_aiLogs[reg.AgentID].Append(log).Append(",");
				}
			}
			_aiLogs[reg.AgentID].AppendLine();
			reg.AILog = _aiLogs[reg.AgentID].ToString();
		}

		/// <summary>
		/// Appends to an existing builder without creating one, so the other overload must already
		/// have logged this agent.
		/// </summary>
		[Conditional("AILOG")]
		public void AddAILog(AIRegisters reg, StringBuilder sb) {
			if (!AILoggerEnabled) {
				return;
			}
			if (string.IsNullOrEmpty(AILoggerAgentID) || (this.AILoggerAgentID != reg.AgentID)) {
				return;
			}

			TrimAILog(reg);

			_aiLogs[reg.AgentID].Append(reg.LastTick).Append(",");
			_aiLogs[reg.AgentID].Append(sb);
			_aiLogs[reg.AgentID].AppendLine();
			reg.AILog = _aiLogs[reg.AgentID].ToString();
		}


		#endregion

		public int TimeTicksSince (int timeTick) {
			return TotalTicks - timeTick;
		}

		/// <summary>
		/// Floors the product of seconds and 30; for example, 1 second gives 30 ticks.
		/// </summary>
		public int SecondsToTicks (int seconds) {
			return (int)Math.Floor(seconds / _tickRate);
		}

		/// <summary>
		/// Floors, so 45 ticks give 1 second and 59 ticks still give 1.
		/// </summary>
		public int TicksToSeconds (int ticks) {
			return (int)Math.Floor(ticks * _tickRate);
		}

		/// <summary>
		/// Reads the JSON once as the base type to get TypeName. Only use-card and create-tower
		/// commands are accepted; everything else returns null. The concrete type is then created
		/// by reflection and filled from the same JSON.
		/// </summary>
		public static BaseAISystemCommand GetDeserializedCommand (string commandStr) {
			BaseAISystemCommand command = JsonConvert.DeserializeObject<BaseAISystemCommand>(commandStr);
			if (command.TypeName != "BELNEZA.Simulation.UseCardAISystemCommand" && command.TypeName != "BELNEZA.Simulation.CreateTowerAISystemCommand") {
				return null;
			}
			object commandObj = Activator.CreateInstance(Type.GetType(command.TypeName));
			JsonConvert.PopulateObject(commandStr, commandObj);
			return CastToDerivedCommand(commandObj);
		}

		/// <summary>
		/// Returns the object as a command only if it is one of the three concrete command types,
		/// otherwise null.
		/// </summary>
		private static BaseAISystemCommand CastToDerivedCommand(object commandObj) {
			CreateTowerAISystemCommand ctCommand = commandObj as CreateTowerAISystemCommand;
			if (ctCommand != null) {
				return ctCommand;
			}
			UseCardAISystemCommand ucCommand = commandObj as UseCardAISystemCommand;
			if (ucCommand != null) {
				return ucCommand;
			}
			PlayEmoteAISystemCommand peCommand = commandObj as PlayEmoteAISystemCommand;
			if (peCommand != null) {
				return peCommand;
			}
			return null;
		}
		#endregion

		#region Helper Method to be moved to AIProg (Optimization Method)
		/// <summary>
		/// Chooses the enemy tower an agent should head for. The side tower on the agent's half of
		/// the field (X above 9000 picks the objective-2 tower, mirrored for team 1) comes first if
		/// active. The other side tower is chosen only when the agent stands near the centre line,
		/// within 2000 of X 9000, before the enemy towers and outside its own end. Otherwise it
		/// falls back to the main tower. Distance is measured centre to centre, and empty results
		/// give int.MaxValue.
		/// </summary>
		public void GetClosestObjectiveAndDistance (AIRegisters reg, out string closest, out int distance) {
			closest = string.Empty;
			distance = int.MaxValue;

			if (reg == null) {
				return;
			}

			bool topObjCloser = true;

			if (reg.PosX > 9000) {
				topObjCloser = false;
			}

			int team = AISystem.SlotToTeam(reg.Slot);
			List<AIAgent> objectives = _opponentTowers;
			if (team == 1) {
				topObjCloser = !topObjCloser;
				objectives = _playerTowers;
			}

			AIAgent topObj = null;
			AIAgent botObj = null;
			AIAgent mainObj = null;
			for (int i = 0; i < objectives.Count; i++) {
				AIAgent objAgent = objectives[i];
				if (objAgent == null) {
					continue;
				}
				if (objAgent.Registers.Objective == AISystem.RIGHT_TOWER_OBJECTIVE) {
					botObj = objAgent;
				} else if (objAgent.Registers.Objective == AISystem.LEFT_TOWER_OBJECTIVE) {
					topObj = objAgent;
				} else {
					mainObj = objAgent;
				}
			}

			AIAgent closestAgent = mainObj;
			//determine if main is preferable

			bool passedBridge = AIWorld.BeforeEnemyTowers(team, reg.PosX, reg.PosY) && !AIWorld.InDefensiveEnd(team, reg.PosX, reg.PosY) && ( Math.Abs( reg.PosX - 9000 ) < 2000 );

			if (topObjCloser) {
				if (topObj != null && topObj.Registers.Active) {
					closestAgent = topObj;
				} else if (botObj != null && botObj.Registers.Active && passedBridge) {
					closestAgent = botObj;
				}
			} else {
				if (botObj != null && botObj.Registers.Active) {
					closestAgent = botObj;
				} else if (topObj != null && topObj.Registers.Active && passedBridge) {
					closestAgent = topObj;
				}
			}

			if (closestAgent != null) {
				distance = AgentGridDistance(reg, closestAgent.Registers);
				closest = closestAgent.Registers.AgentID;
			}
		}
		#endregion
		public void LogMessage(string msg) {
			_currentTickLogs.Add(msg);
		}

		public void LogOverallMessage(string msg) {
			_overallSimLogs.Add(msg);
		}

		/// <summary>
		/// Centre-to-centre grid distance that ignores both sizes.
		/// </summary>
		public int AgentGridDistance(AIRegisters sreg, AIRegisters treg) {
			return AIMath.GridDistance(sreg.PosX, sreg.PosY, 0, treg.PosX, treg.PosY, 0, false);
		}

		/// <summary>
		/// Registers of active agents per team, rebuilt every tick by
		/// BuildPlayerAndOpponentAgentsPositionsTree.
		/// </summary>
		List<AIRegisters> _playerAgents = new List<AIRegisters>(50);
		List<AIRegisters> _opponentAgents = new List<AIRegisters>(50);

		public List<AIRegisters> GetAllRegistersByTeam(int team) {
			if (team == 0) {
				return _playerAgents;
			}
			return _opponentAgents;
		}

		/// <summary>
		/// Rebuilt each tick from start-of-tick positions. CheckForOverlaps uses the all-agents
		/// tree, and target searches use the enemy team's tree.
		/// </summary>
		KDTree<AIRegisters> _playerAgentsTree;
		KDTree<AIRegisters> _opponentAgentsTree;
		KDTree<AIRegisters> _allAgentsTree;


		List<AIRegisters> _allAgents = new List<AIRegisters>(50);
		/// <summary>
		/// Filled by _allAgentsTree.FindRange for each active agent in CheckForOverlaps.
		/// </summary>
		List<AIRegisters> _validOverlapTargets = new List<AIRegisters>(50);

		KDTreeBoundingBox _maxBoundingBox;
		#region K-D TREE Logs
		/// <summary>
		/// Together they pick the single agent that AddAILog records; an empty ID disables logging.
		/// </summary>
		public bool AILoggerEnabled;
		public string AILoggerAgentID = string.Empty;

		string _kdLog;
		public void KDTreeLogClosest (AIRegisters source, AIRegisters target, int distance, string info) {
		}
		#endregion

		/// <summary>
		/// Searches the enemy team's tree within the agent's own radius plus its sight padded by
		/// KNOCKBACK_ROLLOFF. FindClosest narrows searchDistance through the ref argument, so the
		/// value left there is returned as the distance. ClosestID is updated only when a target is
		/// found.
		/// </summary>
		public AIRegisters GetClosestTargetAndDistance (AIRegisters reg, out string closest, out int distance) {
			closest = string.Empty;
			distance = int.MaxValue;

			AIRegisters target = null;
			int searchDistance = reg.GetRadius() + AIMath.RangeToGrid((int)(reg.Data.Sight + AISystem.KNOCKBACK_ROLLOFF));

			if (SlotToTeam(reg.Slot) == 0) {
				_opponentAgentsTree.FindClosest(reg, out target, ref searchDistance);
			} else {
				_playerAgentsTree.FindClosest(reg, out target, ref searchDistance);
			}

			if (target != null) {
				closest = target.AgentID;
				distance = searchDistance;
				reg.ClosestID = closest;
			}

			return target;
		}

		/// <summary>
		/// A webbed air target (MoveType 2) counts as ground. Agents of AgentType 4 can never be
		/// targeted. TargetType 4 hits ground and air but not static bodies. Any other TargetType
		/// hits move types up to its value; for example, TargetType 1 hits 0 and 1 but not 2.
		/// </summary>
		public static bool CanTarget (int sourceTargetType, AIRegisters target) {
			int targetMoveType = target.Data.MoveType;
			if (target.WebCount > 0 && targetMoveType == 2) {
				targetMoveType = 1;
			}

			if (target.Data.AgentType == 4) {
				return false;
			}

			if (sourceTargetType == 4) {
				return targetMoveType == 1 || targetMoveType == 2;
			}

			return (targetMoveType <= sourceTargetType);
		}

		public static bool CanTarget (AIRegisters source, AIRegisters target) {
			return CanTarget(source.Data.TargetType, target);
		}

		#region SINGLE-TICK (By Team) K-D TREE logic
		/// <summary>
		/// Builds the trees from the AgentIndex-sorted snapshot and from active agents only, so
		/// tree shape and search order are the same on every machine.
		/// </summary>
		private void BuildPlayerAndOpponentAgentsPositionsTree(List<AIAgent> agentBuffer) {
			if (_playerAgentsTree == null) {
				_playerAgentsTree = new KDTree<AIRegisters>(this);
			} else {
				_playerAgentsTree.ClearTree();
			}

			if (_opponentAgentsTree == null) {
				_opponentAgentsTree = new KDTree<AIRegisters>(this);
			} else {
				_opponentAgentsTree.ClearTree();
			}

			if (_allAgentsTree == null) {
				_allAgentsTree = new KDTree<AIRegisters>(this);
			} else {
				_allAgentsTree.ClearTree();
			}

			_playerAgents.Clear();
			_opponentAgents.Clear();
			_allAgents.Clear();
			foreach (var agent in agentBuffer) {
				if (!agent.Registers.Active) {
					continue;
				}

				if (SlotToTeam(agent.Registers.Slot) == 0) {
					_playerAgents.Add(agent.Registers);
				} else {
					_opponentAgents.Add(agent.Registers);
				}

				_allAgents.Add(agent.Registers);
			}

			_playerAgentsTree.BuildTree(_playerAgents);
			_opponentAgentsTree.BuildTree(_opponentAgents);
			_allAgentsTree.BuildTree(_allAgents);
		}
		#endregion

		#region K-D TREE

		/// <summary>
		/// Even depths split on X and odd depths on Y, using the KD position fields rather than
		/// PosX and PosY.
		/// </summary>
		public int KDTreeGetCompareValue(AIRegisters target, int compareIndex) {
			if (compareIndex % 2 == 0) {
				return target.KDPosX;
			} else {
				return target.KDPosY;
			}
		}

		public long KDTreeGetCompareValueSq(AIRegisters target, int compareIndex) {
			if (compareIndex % 2 == 0) {
				return target.KDPosX * target.KDPosX;
			} else {
				return target.KDPosY * target.KDPosY;
			}
		}

		/// <summary>
		/// Decides whether a target found in the tree is acceptable. It must be an active, ready
		/// enemy that can be targeted and is not hidden from this source, and two objectives never
		/// target each other. Other TargetCount values skip targets already in MultiTargetIDs. A
		/// king tower passes once CanTarget allows it.
		/// </summary>
		public bool KDTreeIsValidNode(AIRegisters source, AIRegisters target) {
			if (target == null || target.Slot == source.Slot || !target.Active || !target.Ready) {
				return false;
			}

			//don't have objectives targeting each other
			if (source.Objective > 0 && target.Objective > 0) {
				return false;
			}
			if (target.Untargettable) {
				return false;
			}
			if (target.Data.AgentType == 4) {
				return false;
			}
			if (target.Data.NotTargettable == 1) {
				return false;
			} else if (target.Data.NotTargettable == 2) {
				if (target.ProgramIndex != 2) {
					return false;
				}
			} else if (target.Data.NotTargettable == 3) { // is stealthy
				if (target.Stealth == 1 && source.Data.CanTargetStealth == 0) {
					return false;
				}
			}

			//skip multi target IDs
			if (source.Data.TargetCount != 1 && source.MultiTargetIDs != null && source.MultiTargetIDs.Count > 0 && source.MultiTargetIDs.Contains(target.AgentID)) {
				return false;
			}

			if (!AISystem.CanTarget(source, target)) {
				return false;
			}

			if (target.Objective == AISystem.KING_TOWER_OBJECTIVE) {
				return true;
			}

			// A ground attacker going for a target outside the lanes, across the band from Y 15000
			// to 17000 or inside it, is refused if melee. A ranged attacker is accepted only when
			// the surface distance is within its range.
			if (source.Data.MoveType == 1 && !AIWorld.InLane(target.PosX)) {
				bool testRiver = true;
				if (target.PosY <= 15000) {
					testRiver = (source.PosY > 15000);
				} else if (target.PosY >= 17000) {
					testRiver = (source.PosY < 17000);
				}

				if (testRiver) {

					if (source.AttackType == AIRegisters.AttackTypes.MELEE) {
						return false;
					}

					int allowedDistance = AIMath.RangeToGrid((int)source.Data.Range);
					int distance = AgentGridDistance(source, target) - source.GetRadius() - target.GetRadius();

					return (allowedDistance > distance);
				}
			}

			// A target already scheduled to die is worth attacking only if this source's full
			// attack would land before the scheduled kill frame.
			if (target.KillFrame > 0) {
				int attackingAtFrame = source.GetFullAttackTicks(target) + _totalFixedUpdateCount;
				return (attackingAtFrame < target.KillFrame);
			}

			return true;
		}

		/// <summary>
		/// Breaks ties between targets at equal distance by AgentIndex, so the choice never depends
		/// on memory or insertion order.
		/// </summary>
		public bool KDTreeChooseEquivalent(AIRegisters source, AIRegisters target1, AIRegisters target2) {
			if (target1 == null) {
				return true;
			} else if (target2 == null) {
				return false;
			}

			return (target1.AgentIndex > target2.AgentIndex);
		}

		/// <summary>
		/// The tree covers the whole field, 0..18000 by 0..32000, the same bounds used by
		/// GetInverseX and GetInverseY.
		/// </summary>
		public KDTreeBoundingBox KDTreeGetMaxBoundingBox() {
			int maxX = 18000;
			int maxY = 32000;
			_maxBoundingBox = KDTreeBoundingBox.GetKDTreeBoundingBox(0, maxX, 0, maxY);
			return _maxBoundingBox;
		}

		public bool KDTreeIsSameItem(AIRegisters agentA, AIRegisters agentB) {
			return (agentA == agentB);
		}

		public int KDTreeGetDistance(AIRegisters source, AIRegisters target) {
			return AgentGridDistance(source, target);
		}

		public int KDTreeGetDistance(int aX, int aY, int bX, int bY) {
			return (AIMath.GridDistance(aX, aY, 0, bX, bY, 0, false));
		}

		/// <summary>
		/// Squared distance from PosX and PosY, computed in long.
		/// </summary>
		public long KDTreeGetDistanceSq(AIRegisters source, AIRegisters target) {
			return KDTreeGetDistanceSq(source.PosX, source.PosY, target.PosX, target.PosY);
		}

		public long KDTreeGetDistanceSq(int aX, int aY, int bX, int bY) {
			long x = aX - bX;
			long y = aY - bY;
			return ((x * x) + (y * y));
		}
		#endregion

		#region To be Refined

		/// <summary>
		/// ASCII encoding turns characters outside ASCII into '?', so different non-ASCII inputs
		/// can hash alike. The result is 32 uppercase hex digits.
		/// </summary>
		public static string GetMD5Hash(string input) {
			// Step 1, calculate MD5 hash from input
			MD5 md5 = MD5.Create();
			byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
			byte[] hash = md5.ComputeHash(inputBytes);

			// Step 2, convert byte array to hex string
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < hash.Length; i++) {
				sb.Append(hash[i].ToString("X2"));
			}
			return sb.ToString();
		}

		/// <summary>
		/// A string hash that gives the same result on every runtime, unlike string.GetHashCode,
		/// which is why it seeds the random generators. Overflow wraps silently; for example, "A"
		/// gives 7 * 31 + 65 = 282, and "AB" gives 282 * 31 + 66 = 8808.
		/// </summary>
		public static int AIHashCode (object o) {
			string str = o.ToString();
			int hash = 7;
			foreach (char c in str.ToCharArray()) {
				hash = hash * 31 + c;
			}
			return hash;
		}
		#endregion

		/// <summary>
		/// Calls are compiled out unless BELNEZA_STAGING or USE_LOGS is defined. When kept,
		/// IncludeAILogs decides whether the line is stored, formatted as a running count, the
		/// tick, then the message.
		/// </summary>
		[Conditional("BELNEZA_STAGING"), Conditional("USE_LOGS")]
		public static void AddLambdaLog (string logMessage) {
			if (Instance == null) {
				return;
			}
			bool debug = false;
			if (!string.IsNullOrEmpty(Instance._gameDataProvider.GetConstant ("DEBUG_AI_SYSTEM"))) {
				debug = (int.Parse (Instance._gameDataProvider.GetConstant ("DEBUG_AI_SYSTEM")) == 1);
			}
			debug = Instance.IncludeAILogs;
			if (debug) {
				string lambdaLog = string.Empty;
				if (AISystem.Instance != null) {
					lambdaLog += (AISystem.Instance.LamdaLogCount++) + ": ";
					lambdaLog += AISystem.Instance.TotalTicks + ": ";
				}
				lambdaLog += logMessage;
				AISystem.Instance.LambdaLogs.Add (lambdaLog); 
			}
		}

		/// <summary>
		/// Lines collected by AddLambdaLog; LamdaLogCount numbers them in the order they were
		/// added.
		/// </summary>
		public List<string> LambdaLogs = new List<string>();
		int LamdaLogCount;
	}
}
