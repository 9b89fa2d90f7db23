/*
 * Runs the client side of a tick-based battle simulation. It steps AISystem toward a tick computed
 * from wall-clock time since match start, and keeps one HailActor GameObject per AIAgent in step
 * with it. A repeating invoke runs ActualFixedUpdate, or ReplayFixedUpdate in replays; each one
 * ticks the simulation, saves compressed snapshots and then calls TickClient, which culls dead
 * actors and applies hit effects that OnAIEvent recorded. AI events such as SPAWN, DEPLOY,
 * TRANSFORM and DAMAGE_ORDER create, swap or decorate actors, while proxy actors and range
 * indicators preview card placement and are handed to the real agent when it appears. Late or
 * missed commands rewind the simulation to an earlier snapshot and replay it in a hidden fast
 * update, and losing the connection pauses ticking and snapshots until it returns.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Linq;
using System.Collections.Generic;
using BELNEZA.AvatarCommon;
using Hail.UI;
using BELNEZA.Simulation;
using BELNEZA.Logging;
using BELNEZA.Client;
using BELNEZA;
using BELNEZA.Events;
using BELNEZA.Telemetry;

/// <summary>
/// A MonoBehaviour used as a singleton: Awake sets Instance, and other code reaches it through
/// ActorManager.Instance. Init registers it with AIEventManager for all events, so every AI event
/// passes through OnAIEvent.
/// </summary>
public class ActorManager : HailManager, IAIEventListener
{
	#region Properties

	/// <summary>
	/// Live actor for each simulated agent. CreateActor refuses an agent that is already a key
	/// here, so an entry must be removed, or the map cleared, before a fresh actor can be built for
	/// the same agent.
	/// </summary>
	public Dictionary<AIAgent, HailActor> Actors = new Dictionary<AIAgent, HailActor>();
	/// <summary>
	/// Placement previews keyed by "DataID_SpawnX_SpawnY". CreateActor builds the same key from the
	/// spawned agent's position and takes over the matching preview instead of instantiating a
	/// prefab, so a preview carries over only when the unit spawns at exactly the previewed
	/// coordinates.
	/// </summary>
	public Dictionary<string, GameObject> ProxyActors = new Dictionary<string, GameObject>();
	/// <summary>
	/// Custom FX recorded per damage order by the DAMAGE_ORDER event. TickClient applies an entry
	/// and removes it once its order reports WasExecuted, and only while not fast updating.
	/// </summary>
	public Dictionary<AIDamageOrder, HailAnimator.CustomFXConfig> CustomEC = new Dictionary<AIDamageOrder, HailAnimator.CustomFXConfig>();
	/// <summary>
	/// Scale-on-hit settings per damage order, filled and consumed the same way as CustomEC.
	/// </summary>
	public Dictionary<AIDamageOrder, HailAnimator.ScaleUnitConfig> ScaleConfigs = new Dictionary<AIDamageOrder, HailAnimator.ScaleUnitConfig>();
	/// <summary>
	/// Original actors parked while their agent is shown by a transformed actor.
	/// RevertTransformFromActor moves an entry back into Actors, and TickClient kills the parked
	/// actor when it culls the live one.
	/// </summary>
	public Dictionary<AIAgent, HailActor> TransformedPool = new Dictionary<AIAgent, HailActor>();

    /// <summary>
    /// When true, both tick methods return early. It is set on connection loss, and inside the
    /// catch-up loop of ActualFixedUpdate while ticks run.
    /// </summary>
    public bool IsTickingDisabled { get; set; }

	#endregion

	#region Members

	/// <summary>
	/// Match start in UTC milliseconds; the time elapsed since this value sets the target tick.
	/// </summary>
	private double _startTimestamp = 0;
	private int _tickAtLastChange = 0;
	private double _timeAtLastChange = 0;
	/// <summary>
	/// Name passed to InvokeRepeating and CancelInvoke, so it must match the ActualFixedUpdate
	/// method name exactly.
	/// </summary>
	private const string UPDATE_METHOD = "ActualFixedUpdate";
	/// <summary>
	/// Read from game data in Awake. When true, a recovered connection or a MISSED_ACTION event
	/// re-fetches the server's command list and resimulates.
	/// </summary>
	public bool _restoreOnMissedAction = false;
	private bool _restoreOnInvalidTick = false; //when we receive a command out-of-order with simulation, do we go back and resimulate?

	/// <summary>
	/// Indexed by agent slot, so it holds slots 0 and 1 only. CreateActor fills it for agents whose
	/// objective is KING.
	/// </summary>
	private HailActor[] kingTowerList = new HailActor[2];
	/// <summary>
	/// Last observed reachability, so UpdateConnectionReachability reacts only to a change and not
	/// on every tick.
	/// </summary>
	private bool _nextworkAvailable = false;
	/// <summary>
	/// One range indicator per card id, shared by every proxy unit of that card. When CreateActor
	/// runs, it hands the indicator to the real agent for spells or removes it for buildings.
	/// </summary>
	private Dictionary<string, UnitRangeIndicatorController> _proxyRangeIndicatorsByCardId = new Dictionary<string, UnitRangeIndicatorController>();
	private int _ticksPerSecond = 30;
	/// <summary>
	/// Seconds between invokes of the update method. Awake recomputes it as 1 / _ticksPerSecond
	/// when game data is present.
	/// </summary>
	private double _tickRate = 0.033333301544189453125;
	/// <summary>
	/// Gates ReplayFixedUpdate only. CleanUp clears it, and each resimulation sets it again.
	/// </summary>
	private bool shouldTick = true;
	private int _showDesyncInterval = 10; // How often to show the desync screen in seconds.
	/// <summary>
	/// UTC milliseconds when the low-connectivity indicator was last shown; a negative value means
	/// it has not been shown yet.
	/// </summary>
	private double _lastDesyncShownTime = -1;
	private List<HailActor> _actorBuffer = new List<HailActor>(); // For removing deleted and used actors.
	private bool _toggleShowActorsOnDesync = true;
	/// <summary>
	/// Rolling store of compressed simulation states used to rewind; SnapshotGameStateUpdate
	/// decides when one is taken and how many are kept.
	/// </summary>
	private List<GameStateSnapshotInfo> _savedGameStateSnapshots = new List<GameStateSnapshotInfo>();
	private bool _enableTickLatency = true;
	/// <summary>
	/// Upper bound, in milliseconds, on the latency added to elapsed time in ActualFixedUpdate.
	/// </summary>
	private int _maxAdjustMs = 1000;
	/// <summary>
	/// True while a server command list fetch is outstanding. ActualFixedUpdate returns early, and
	/// a second restore request is refused until the fetch callback clears the flag.
	/// </summary>
	private bool RestoringCommandList = false;
	/// <summary>
	/// When true, the start timestamp is read from the PvP service on every update instead of being
	/// cached once here.
	/// </summary>
	private bool _pvpStartTimeSync = false;
	/// <summary>
	/// Running indicator coroutine, kept so that a new request can stop it before starting again.
	/// </summary>
	private Coroutine _desyncRoutine = null;

	#endregion
	
	#region Accessors

	/// <summary>
	/// Singleton reference.
	/// </summary>
	public static ActorManager Instance { get; private set; }
	/// <summary>
	/// Checks if the Actor Manager is currently playing a non-ticking catch up.
	/// </summary>
	public bool IsFastUpdating { get; private set; }

	#endregion
	
	#region Initialization

	/// <summary>
	/// Run when this instance of the script is being loaded
	/// </summary>
	public void Awake()
	{
		// Set before anything else, so Instance is valid for scripts that run after this Awake.
		Instance = this;

        // Without game data every field keeps its initializer, e.g. 30 ticks per second and a
        // desync interval of 10 seconds. Each lookup below passes the same default.
        if (GamedataManager.Instance != null)
        {
            _showDesyncInterval = GamedataManager.Instance.Gamedata.Constants.GetIntConstant("battle_show_desync_interval_seconds", 10);
            _ticksPerSecond = GamedataManager.Instance.Gamedata.Constants.GetIntConstant("battle_game_ticks_per_second", 30);
            // Keeps the invoke interval consistent with the configured rate; 20 ticks per second
            // gives 0.05 s.
            _tickRate = 1.0 / _ticksPerSecond;
            _toggleShowActorsOnDesync = GamedataManager.Instance.Gamedata.Constants.GetBoolConstant("battle_toggle_show_actors_on_resim", true);
            _restoreOnMissedAction = GamedataManager.Instance.Gamedata.Constants.GetBoolConstant("battle_restore_on_missed_action", false);
            _restoreOnInvalidTick = GamedataManager.Instance.Gamedata.Constants.GetBoolConstant("battle_restore_on_invalid_tick", false);

            _enableTickLatency = GamedataManager.Instance.Gamedata.Constants.GetBoolConstant("actor_manager_enable_tick_latency", true);
            _maxAdjustMs = GamedataManager.Instance.Gamedata.Constants.GetIntConstant("actor_manager_max_adjust_ms", 1000);

            _pvpStartTimeSync = GamedataManager.Instance.Gamedata.Constants.GetBoolConstant("PVP_STARTTIME_SYNC_PER_ACT", false);
        }

		// Starts in the reachable state, so the first update reacts only if the network is already
		// down.
		_nextworkAvailable = true;
	}

	private void OnEnable()
	{
		// Socket events drive the same pause and resume paths as the reachability polling in
		// UpdateConnectionReachability.
		GameEventsManager.Instance.RegisterListener("ON_SOCKET_CONNECTED", new Action(OnConnectionRecovered));
		GameEventsManager.Instance.RegisterListener("ON_SOCKET_DISCONNECTED", new Action(OnConnectionDropped));
	}

	private void OnDisable()
	{
		// Mirrors the registration in OnEnable, so a disabled manager stops reacting to socket
		// events.
		GameEventsManager.Instance.UnregisterListener("ON_SOCKET_CONNECTED", new Action(OnConnectionRecovered));
		GameEventsManager.Instance.UnregisterListener("ON_SOCKET_DISCONNECTED", new Action(OnConnectionDropped));
	}

	/// <summary>
	/// Run when this instance of the script is being loaded but after all instances have been awoken.
	/// </summary>
	public override IEnumerator Init()
	{
        // _takeSnapshots is static, so it is reset here in case an earlier connection drop left it
        // false.
        _takeSnapshots = true;

        shouldTick = true;
		// From here on every AI event reaches OnAIEvent; OnDestroy undoes this registration.
		AIEventManager.Instance.RegisterForAllEvents( this ); //This call instantiates the AIEventManager

		// Replays advance exactly one tick per invoke, while live games use ActualFixedUpdate,
		// which catches up to wall-clock time. The first invoke runs immediately and then repeats
		// every _tickRate seconds.
		if(HailGame.Instance.GameType == HailGame.GameTypes.REPLAY)
			InvokeRepeating("ReplayFixedUpdate", 0.0f, (float)_tickRate);
		else
			InvokeRepeating(UPDATE_METHOD, 0.0f, (float)_tickRate);
		
		// Init finishes in a single step; ticking carries on through the repeating invoke
		// scheduled above.
		yield break;
	}

	private void FixedUpdate()
	{
	}

	/// <summary>
	/// Advances replay playback by one simulation tick per invoke, with no clock catch-up, then
	/// updates actors. SnapshotGameStateUpdate returns at once for replays, so replays keep no
	/// rewind points.
	/// </summary>
	private void ReplayFixedUpdate()
	{
		if(HailGame.Instance == null || HailGame.Instance.GameState != HailGame.GameStates.RUNNING || HailGame.Instance.GameType != HailGame.GameTypes.REPLAY)
			return;
	
		//If we render beyond the current playback buffer, disable ticks.
		if(!shouldTick || IsTickingDisabled)
			return;

		// Order matters: Tick produces agent state and damage orders, TickClient turns them into
		// visuals, and LateTick runs last.
		if(AISystem.Instance != null)
		{
			AISystem.Instance.Tick();
			SnapshotGameStateUpdate();
			TickClient();
			AISystem.Instance.LateTick();
		}
	}

	/// <summary>
	/// Pauses both simulation ticks and snapshot capture, and shows a blocking no-connection screen
	/// until OnConnectionRecovered runs.
	/// </summary>
	private void OnConnectionDropped () {
		_takeSnapshots = false;
		IsTickingDisabled = true;
		WindowsManager.ShowLoading(LoadingViewType.NO_CONNECTION, true, true);
	}

	public void OnConnectionRecovered () {
		WindowsManager.HideLoading(LoadingViewType.NO_CONNECTION);
		// With rollback enabled, ticking stays paused until the server command list has been
		// fetched and applied. The callback resumes ticking whether or not the restore succeeded,
		// because its argument is ignored.
		if(_restoreOnMissedAction)
		{
			WindowsManager.ShowLoading(LoadingViewType.BLOCKING_THROBBER, true, true);
			ActorManager.Instance.RestoreToServerCommandList((bool err) =>
			{
				_takeSnapshots = true;
	            IsTickingDisabled = false;
				WindowsManager.HideLoading(LoadingViewType.BLOCKING_THROBBER);
	        }); 
		}
		else
		{
			// Without rollback, ticking resumes at once, and ActualFixedUpdate catches up from the
			// clock alone.
			_takeSnapshots = true;
	        IsTickingDisabled = false;
		}
		WindowsManager.HideLoading(LoadingViewType.BLOCKING_THROBBER);
	}

	/// <summary>
	/// Sends a heartbeat to the PvP service every 5 seconds for as long as the coroutine runs. The
	/// loop has no exit, so the coroutine runs until it is stopped or its object is destroyed.
	/// </summary>
	private IEnumerator MatchHeartBeat()
	{
		while(true)
		{
			yield return new WaitForSeconds(5f);
            ClientManager.Instance.HailPVPService.MatchHeartBeat();
		}
	}

	/// <summary>
	/// Loads an actor GameObject.
	/// </summary>
	/// <param name="id">The id of the GameObject.</param>
	/// <returns>The loaded actor.</returns>
	private GameObject LoadActor(string id)
	{
		GameObject prefab = null;

        // Ids listed in the keyframe manager's baked-mesh table load from the keyframe bundle, and
        // all other ids from the regular character bundle. Both paths append ".prefab" to the id.
        Dictionary<string, string> BakedMeshList = HailKeyframeManager.Instance.UseBakedMesh;

        if (BakedMeshList.ContainsKey(id))
        {
            //Get keyframe prefab
			prefab = AssetManager.Instance.LoadAsset("CharactersKeyframe_Bundle/" + id + ".prefab", AssetManager.AssetStorage.TEMPORARY) as GameObject;

		}
        else//Get the normal prefabs
		{
            prefab = AssetManager.Instance.LoadAsset("Characters_Bundle/" + id + ".prefab", AssetManager.AssetStorage.TEMPORARY) as GameObject;
		}

	   
		// Null when the asset is missing or is not a GameObject, because of the as cast. Callers
		// either fall back or return null themselves.
		return prefab;
	}

	/// <summary>
	/// Polls Unity's reachability on each update and fires the drop or recovery handler only on a
	/// transition, so one long outage produces one drop and one recovery.
	/// </summary>
	private void UpdateConnectionReachability()
	{
		if(_nextworkAvailable && Application.internetReachability == NetworkReachability.NotReachable)
		{
			_nextworkAvailable = false;
			OnConnectionDropped();
		}

		if(!_nextworkAvailable && Application.internetReachability != NetworkReachability.NotReachable)
		{
			_nextworkAvailable = true;
			OnConnectionRecovered();
		}
	}

	/// <summary>
	/// Run Update on a fixed time step.
	/// </summary>
	public void ActualFixedUpdate()
	{
		// Runs before the pause checks, so an outage is still detected while ticking is disabled.
		UpdateConnectionReachability();

		// Nothing ticks while a server command list is being fetched, so the state that is about
		// to be rewound does not advance further.
		if(RestoringCommandList)
			return;

		//If we render beyond the current playback buffer, disable ticks.
		if(IsTickingDisabled || HailGame.Instance == null || HailGame.Instance.GameState != HailGame.GameStates.RUNNING)
		{
			return;
		}

		// Replays are handled by ReplayFixedUpdate, so this path covers the other game types only.
		if(AISystem.Instance != null && HailGame.Instance.GameData.GameType != HailGame.GameTypes.REPLAY)
		{
            double nowTS = ClientManager.Instance.GetUTCTimeMilliseconds();

            // Shared mode: the PvP service start time is authoritative. If it is still zero, it is
            // seeded with the current time so later calls agree on it.
            if (_pvpStartTimeSync)
            {
                if (ClientManager.Instance.HailPVPService.StartTimestamp == 0)
                {
                    ClientManager.Instance.HailPVPService.StartTimestamp = nowTS;
                }
                _startTimestamp = ClientManager.Instance.HailPVPService.StartTimestamp;
            }
            else
            {
                // Local mode: the start time is fixed on the first running update, taken from the
                // PvP service if it has one and otherwise from the current time.
                if (_startTimestamp == 0)
                {
                    _startTimestamp = ClientManager.Instance.HailPVPService.StartTimestamp;

                    if(_startTimestamp == 0){
                        _startTimestamp = nowTS;
                    }
                }
            }

            // Milliseconds elapsed since match start.
            double tickOffset = nowTS - _startTimestamp;

            // SPEC-302: Actor Manager local clock adjustment
            if(_enableTickLatency) {
                // Half of the last measured latency is added, clamped to the range
                // 0.._maxAdjustMs. Example: a latency of 240 adds 120 ms, while 3000 gives 1500,
                // which the default limit cuts to 1000.
                double latencyInMillis = ClientManager.Instance.Client.GetLastLatency() / 2f;
                if (latencyInMillis > _maxAdjustMs)
                {
                    latencyInMillis = _maxAdjustMs;
                }
                if (latencyInMillis < 0)
                {
                    latencyInMillis = 0;
                }
                tickOffset += latencyInMillis;
            }

			// Example: 2050 ms elapsed at 30 ticks per second gives 2.05 * 30 = 61.5, truncated to
			// tick 61. A negative offset, as when rejoining before the start time, is raised to
			// tick 1 below.
			int targetTick = (int)((tickOffset / 1000.0) * _ticksPerSecond);

            // Case when player rejoin before war started.
            if (targetTick < 0)
                targetTick = 1;

			//Lets check for desyncs, and if we are more than a second out of sync, show the desync indicator.
			float desyncSeconds = (targetTick - AISystem.Instance.TotalTicks) / (float)_ticksPerSecond;
			// Seconds the simulation lags behind the target. Example: target 61 with TotalTicks 20
			// gives 41 / 30 = 1.37 s, which is over one second, so low CPU is reported and the
			// indicator shows, at most once per _showDesyncInterval seconds. TotalTicks must
			// exceed 1, so the first ticks of a match are not counted.
			if(desyncSeconds > 1 && AISystem.Instance.TotalTicks > 1)
			{
                TelemetryManager.Instance.ReportLowCPU(desyncSeconds);

                if(_lastDesyncShownTime < 0)
                {
                    ShowLowConnectivityIndicator();
                    _lastDesyncShownTime = nowTS;
                }
                else
                {
                    double elapsedTime = nowTS - _lastDesyncShownTime;
                    // Example with an interval of 10: if the indicator was shown at 50000 ms and
                    // the lag persists, it shows again on the first update at or after 60000 ms.
                    if((elapsedTime / 1000.0) >= _showDesyncInterval)
                    {
                        ShowLowConnectivityIndicator();
                        _lastDesyncShownTime = nowTS;
                    }
                }
			}

			//We're desynced at least three seconds, do a fast update until we're caught up.
			if(!IsFastUpdating && desyncSeconds >= 3)
			{
				// Three seconds or more of lag: actors and FX are hidden while the loop below runs
				// many ticks in one call.
				BeginFastUpdate();
			}

			// Catches up within one call, running one simulation tick and one snapshot check per
			// iteration. The loop stops early when AISystem.ShouldTick is false.
			while(AISystem.Instance.TotalTicks < targetTick)
			{
				if(AISystem.Instance.ShouldTick == false)
				{
					break;
				}

				// Held true for the whole loop, so anything that reads it during Tick sees ticking
				// as disabled; it is set back to false after the loop.
				IsTickingDisabled = true;
                AISystem.Instance.Tick();
                SnapshotGameStateUpdate();
			}

			IsTickingDisabled = false;

			// A fast update ends in the same call that caught up. The hide and show coroutines
			// both wait for end of frame before touching actors.
			if(IsFastUpdating)
			{
				CompleteFastUpdate();
			}

			// TickClient runs once per invoke, however many simulation ticks the loop ran.
			if(!IsFastUpdating)
			{
				TickClient();
			}

			if(AISystem.Instance != null)
			{
				AISystem.Instance.LateTick();			
			}
		}
	}

	public void TickClient()
	{
		//Lets loop through all of the actors and tell them to update, if they've been marked as destroyed, or the agent has been destroyed, remove them.
		_actorBuffer.Clear();
		// Brings the visuals in line with the simulation: it first culls actors, then turns
		// executed damage orders into effects. The existing comment above covers the culling rule.
		var enumerator = Actors.GetEnumerator();
		while(enumerator.MoveNext())
		{
			HailActor actor = enumerator.Current.Value;
			// King actors are never culled by this check, even when destroyed or hidden.
			if((actor.Agent.Registers.Destroy || actor.Agent.Registers.Hidden) && actor.Agent.Registers.Objective != AIConfig_Entity.ObjectiveTypes.KING) //Must clean up actor
			{
                _actorBuffer.Add(actor);
			}
			else if(actor.ShouldUpdateHealth())
			{
			    actor.UpdateHealthBar(actor.Agent.Registers.Shield, actor.Agent.Registers.Health);
				AIEventManager.Instance.Post( new AIEvent( actor.Agent, AIEvent.AIEventTypes.HEALTH_UPDATED, actor.GetHealthPercentageInteger() ) );
			}

            // Also culls an actor whose agent id is no longer among AISystem's agents.
            if(!string.IsNullOrEmpty(actor.Agent.AgentID) && !AISystem.Instance.Agents.ContainsKey(actor.Agent.AgentID))
            {
                _actorBuffer.Add(actor);
            }
		}

		// Killing only after enumeration keeps Actors unchanged while its enumerator is live, as
		// Dictionary requires.
		for (int i = 0; i < _actorBuffer.Count; ++i)
		{
            HailActor actor = _actorBuffer[i];
			if(actor.Agent != null)
			{
				// A parked original from a transformation is killed together with its replacement,
				// so the pool does not keep actors of culled agents.
				if(TransformedPool.ContainsKey(actor.Agent))
				{
					TransformedPool[actor.Agent].Kill();
					TransformedPool.Remove(actor.Agent);
				}
			}

			actor.Kill();
		}

		// No damage effects are produced during fast update, and CustomEC and ScaleConfigs entries
		// are not consumed until a later update that is not fast updating.
		if(!ActorManager.Instance.IsFastUpdating)
		{
			List<AIDamageOrder> orders = AISystem.Instance.DamageOrders;

			for(int i = 0; i < orders.Count; i++)
			{
				// Orders that have not executed yet are left alone, so their recorded FX wait for
				// a later update.
				if(orders[i].WasExecuted)
				{
                    // With a custom FX recorded, it is applied as a persistent effect to the
                    // primary target, to every splash target and to every secondary target. The
                    // hit spark branch below is then skipped for this order.
                    if(CustomEC.ContainsKey(orders[i]))
                    {
                        HailAnimator.CustomFXConfig pfx = CustomEC[orders[i]];
                        CustomEC.Remove(orders[i]);

						AIAgent targetAgent = AISystem.Instance.GetAgentFromID(orders[i].TargetID);

						if(targetAgent != null)
						{
		                    if(Actors.ContainsKey(targetAgent) && Actors[targetAgent] != null)
		                    {
								// Keeps an order whose target is its own source from applying the
								// effect to that source.
								if(targetAgent.AgentID != orders[i].SourceID)
								{
			                        Actors[targetAgent].ApplyPersistent(pfx);
								}
		                    }
						}

						for(int j = 0; j < orders[i].SplashTargetIDs.Count; j++)
						{
							targetAgent = AISystem.Instance.GetAgentFromID(orders[i].SplashTargetIDs[j]);

							if(targetAgent != null)
							{
			                    if(Actors.ContainsKey(targetAgent) && Actors[targetAgent] != null)
			                    {
			                        Actors[targetAgent].ApplyPersistent(pfx);
			                    }
							}
						}

						for(int j = 0; j < orders[i].SecondaryTargetIDs.Count; j++)
						{
							targetAgent = AISystem.Instance.GetAgentFromID(orders[i].SecondaryTargetIDs[j]);

							if(targetAgent != null)
							{
			                    if(Actors.ContainsKey(targetAgent) && Actors[targetAgent] != null)
			                    {
			                        Actors[targetAgent].ApplyPersistent(pfx);
			                    }
							}
						}						
                    }
					//Plays a hit spark
					else if(orders[i].DamageConfig.Damage != 0)
					{
						for(int j = 0; j < orders[i].SecondaryTargetIDs.Count; j++)
						{
							AIAgent secondaryTarget = AISystem.Instance.GetAgentFromID(orders[i].SecondaryTargetIDs[j]);
							if(secondaryTarget != null)
							{
								if(Actors.ContainsKey(secondaryTarget) && Actors[secondaryTarget] != null)
								{
									Actors[secondaryTarget].HailFXStateTracker.PlayRealHit(BELNEZA.Simulation.AISystem.SlotToTeam(secondaryTarget.Registers.Slot));
								}
							}
						}

						for(int j = 0; j < orders[i].SplashTargetIDs.Count; j++)
						{
							AIAgent splashTarget = AISystem.Instance.GetAgentFromID(orders[i].SplashTargetIDs[j]);
							if(splashTarget != null)
							{
								if(Actors.ContainsKey(splashTarget) && Actors[splashTarget] != null)
								{
									Actors[splashTarget].HailFXStateTracker.PlayRealHit(BELNEZA.Simulation.AISystem.SlotToTeam(splashTarget.Registers.Slot));
								}
							}
						}
					}

                    // Scale configs do not depend on the FX branch above, and they apply to
                    // primary, splash and secondary targets alike.
                    if(ScaleConfigs.ContainsKey(orders[i]))
                    {
                        HailAnimator.ScaleUnitConfig scaleConfig = ScaleConfigs[orders[i]];
                        ScaleConfigs.Remove(orders[i]);

						AIAgent targetAgent = AISystem.Instance.GetAgentFromID(orders[i].TargetID);

						if(targetAgent != null)
						{
		                    if(Actors.ContainsKey(targetAgent) && Actors[targetAgent] != null)
		                    {
		                        Actors[targetAgent].ApplyScaleConfig(scaleConfig);
		                    }
						}

						for(int j = 0; j < orders[i].SplashTargetIDs.Count; j++)
						{
							targetAgent = AISystem.Instance.GetAgentFromID(orders[i].SplashTargetIDs[j]);

							if(targetAgent != null)
							{
			                    if(Actors.ContainsKey(targetAgent) && Actors[targetAgent] != null)
			                    {
			                        Actors[targetAgent].ApplyScaleConfig(scaleConfig);
			                    }
							}
						}

						for(int j = 0; j < orders[i].SecondaryTargetIDs.Count; j++)
						{
							targetAgent = AISystem.Instance.GetAgentFromID(orders[i].SecondaryTargetIDs[j]);

							if(targetAgent != null)
							{
			                    if(Actors.ContainsKey(targetAgent) && Actors[targetAgent] != null)
			                    {
			                        Actors[targetAgent].ApplyScaleConfig(scaleConfig);
			                    }
							}
						}
                    }
				}
			}
		}
	}

	/// <summary>
	/// Accepts an action only if it is non-null, its ActionID has not been processed by AISystem
	/// yet, and it carries a command. ProcessPvpAction reads action.Command without checking it
	/// again.
	/// </summary>
	public bool ValidatePvpAction(HailMatchAction action) {
		if (action == null) {
			return false;
		}

		if(AISystem.Instance != null && AISystem.Instance.IsDuplicateCommand(action.ActionID))
		{
			return false;
		}

		UseCardAISystemCommand command = action.Command;

		if (command == null) {
			return false;
		}

		return true;
	}

	public bool ProcessPvpAction(HailMatchAction action, Action<bool> successCallback = null) {
        UseCardAISystemCommand command = action.Command;

        // Example: SpawnTick 100 with SpawnDelay 30 runs at tick 130.
        int commandTick = command.SpawnTick + command.SpawnDelay;
        command.Tick = commandTick;
        command._aiSystem = AISystem.Instance;
        command.ActionID = action.ActionID;
		command.LastActionID = action.LastActionID;
		if (!string.IsNullOrEmpty(command.ActionID))
		{
			// Convert.ToInt32 throws FormatException for a non-numeric ActionID, so action ids
			// must be decimal integers.
			command.ActionIndex = Convert.ToInt32(command.ActionID);
		}

		// Example: at TotalTicks 140, a command for tick 130 is late.
		if(AISystem.Instance.TotalTicks > commandTick) //command tick was in the past out of order
		{
			//if lastAction is missing, don't attempt rollback
			if(!string.IsNullOrEmpty(command.LastActionID) && !AISystem.Instance.IsDuplicateCommand(command.LastActionID))
			{
				//report missed commands in telemetry
				if(successCallback != null)
					successCallback(true);
				// If the action named by LastActionID has not been processed yet, the gap is
				// posted as MISSED_ACTION and this command is not queued, though the callback
				// still receives true. OnAIEvent may then fetch the full server command list.
				AIEventManager.Instance.Post(new AIEvent(null, AIEvent.AIEventTypes.MISSED_ACTION, null));

				return true;
			}
			else
			{
                // A late command whose predecessor is known has its id appended to the state's
                // late-command list, and telemetry receives how many ticks late it is.
                AISystem.State systemState = AISystem.Instance.CurrentState;
                systemState.LateUseCardCommandIds += command.ActionID + ",";
				TelemetryManager.Instance.ReportLateCommand(AISystem.Instance.TotalTicks - commandTick);

				// With rewind enabled, the command is queued as delayed and the simulation
				// resimulates from the newest snapshot before its SpawnTick. Otherwise execution
				// falls through, and the command is queued normally despite its past tick.
				if(_restoreOnInvalidTick)
				{
					command.SuccessCallback = successCallback;
					AISystem.Instance.AddAISystemDelayedCommand(command);
					Instance.ResimulateFromSnapshot(command.SpawnTick);
					return true;
				}
			}
		}
		
		// Normal path; the callback is stored on the command for AISystem to call.
		command.SuccessCallback = successCallback;
		AISystem.Instance.AddAISystemCommand( command );
		return true;
	}

	/// <summary>
	///Creates preview objects to follow card placement.
	/// </summary>
	public List<GameObject> CreateProxyActorsFromCard(CardData cardData, int team = 0)
	{
		// Always returns a list, which is empty for null card data. A unit without a layout
		// position of its own is placed at the first layout position.
		List<GameObject> actorsList = new List<GameObject>();

		if(cardData == null)
			return actorsList;

		List<AgentData> units = cardData.GetAgentDatas();
		List<IntVector2> layoutSpawnPositions = AISystem.Instance.GetLayout(cardData.Model.Layout, 9000, 16000, AISystem.TeamToSlot(team));

		for(int i = 0; i < units.Count; i++)
		{
			IntVector2 spawnPosition = layoutSpawnPositions[0];
			if(i < layoutSpawnPositions.Count)
				spawnPosition = layoutSpawnPositions[i];

			units[i].SpawnX = spawnPosition.X;
			units[i].SpawnY = spawnPosition.Y;
			// Writes the position and slot into the card's AgentData objects themselves before
			// creating each preview.
			units[i].Slot =AISystem.TeamToSlot(team);
			// With addToDict false, these previews are only returned to the caller and are never
			// stored in ProxyActors, so CreateActor cannot take them over.
			GameObject actor = CreateProxyActor(units[i], false, team);

			// Rotates team 1 previews half a turn unless the unit always faces the player.
			if(actor != null && team == 1)
			{
				//Facing how, I guess.
				if(units[i].AlwaysFacePlayer == 0)
					actor.transform.eulerAngles += new Vector3(0f, 180f, 0f);
			}
			

			// A unit whose model or prefab fails to load is left out of the list, and the loop
			// continues.
			if(actor == null)
			{
				continue;
			}

			actorsList.Add(actor);
		}

		return actorsList;
	}

	/// <summary>
	/// Gets the current rate of ticks per second.
	/// </summary>
	/// <returns>The current tick rate.</returns>
	public double GetTickRate()
	{
		// Seconds between invokes rather than ticks per second, e.g. about 0.0333 at 30 ticks per
		// second.
		return _tickRate;
	}

	/// <summary>
	/// Sets the tick rate.
	/// </summary>
	/// <param name="tickRate">Seconds between each tick.</param>
	public void SetTickRate(double tickRate)
	{
		// Reschedules the ActualFixedUpdate invoke at the new interval, starting immediately.
		// ActualFixedUpdate derives its target tick from _ticksPerSecond, so this changes how
		// often catch-up runs, not how many ticks the elapsed time is worth.
		_tickAtLastChange = AISystem.Instance.TotalTicks;
		_timeAtLastChange = ((ClientManager.Instance.GetUTCTimeMilliseconds() - _startTimestamp) / 1000.0);

		CancelInvoke(UPDATE_METHOD);

		_tickRate = tickRate;
		InvokeRepeating(UPDATE_METHOD, 0.0f, (float)_tickRate);
	}
	
	/// <summary>
	/// Attempts to create a desync if needed.
	/// </summary>
	/// <param name="tickTimes">The number of times to tick the system.</param>
	public void ForceTicks(int tickTimes)
	{
		_tickAtLastChange = AISystem.Instance.TotalTicks;
		_timeAtLastChange = ((ClientManager.Instance.GetUTCTimeMilliseconds()  - _startTimestamp) - (_tickRate * tickTimes)) / 1000.0;
	}

    public static string GetPrefabFromCharacter(UnitModel unit)
    {
        string prefabName = unit.Character;
        // Non-building characters, and buildings that are not kings, keep their name unchanged.
        if (!unit.Character.Contains("building")) return prefabName;
        if (unit.Character.Contains("king"))
        {
            string scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
            // Example: scene "arena_desert_merged" gives the suffix "desert", and character
            // "building_king_blue" becomes "building_king_desert". Replace swaps every occurrence
            // of the last segment, not only the final one.
            var sceneSplit = scene.Replace("_merged", string.Empty).Split('_');
            if (sceneSplit.Length > 0)
            {
                string towerSuffix = sceneSplit[sceneSplit.Length - 1];
                var characterSplit = unit.Character.Split('_');
                if (characterSplit.Length > 0)
                {
                    prefabName = unit.Character.Replace(characterSplit[characterSplit.Length - 1], towerSuffix);
                }
            }
        }
        return prefabName;
    }

    private GameObject GrabActor(GameObject p, Vector3 pos, Quaternion rot)
    {
        GameObject actor = Instantiate(p, pos, rot) as GameObject;
        return actor;
    }

    /// <summary>
    /// Creates a proxy actor from agent data
    /// </summary>
    public GameObject CreateProxyActor(AgentData agentData, bool addToDict = true, int team = 0)
	{
		// Returns null for an unknown unit model or a prefab that fails to load.
		UnitModel unitModel = GamedataManager.Instance.Gamedata.Units.GetUnitModelByID(agentData.DataID);
		UnitData unitData = new UnitData(unitModel, agentData.CardID, agentData.Level);
		if(unitModel == null)
		{
			return null;
		}

		Vector3 pos;
		// SpawnX and SpawnY are simulation coordinates converted to world space; the prefab's own
		// height then replaces y.
		HailGame.PositionToWorld((int)agentData.SpawnX, (int)agentData.SpawnY, out pos);

        string prefabName = GetPrefabFromCharacter(unitModel);
       
		GameObject p = LoadActor(prefabName);
		if(p != null)
		{ 
			pos.y = p.transform.position.y;

			GameObject actor = GrabActor(p, pos, Quaternion.identity);
			// This name is the ProxyActors key. It matches the key CreateActor builds from DataID
			// and position, which is how a spawned agent inherits its preview.
			actor.name = agentData.DataID + "_" + agentData.SpawnX + "_" + agentData.SpawnY;
		
			HailAnimator anim = actor.GetComponent<HailAnimator>();
			// Units flagged StartHidden get all child renderers disabled in the preview as well.
			if(anim != null && anim.StartHidden)
			{
				Renderer[] renderers = actor.GetComponentsInChildren<Renderer>();
				for(int i = 0; i < renderers.Length; ++i)
				{
					renderers[i].enabled = false;
				}
			}

			Animator anime = actor.GetComponent<Animator>();
			if( anime != null)
			{
				// Freezes animation on previews that use a Unity Animator; prefabs without one
				// initialize their keyframe animator instead.
				anime.speed = 0f;
			}
			else{
				HailKeyframeAnimator keyframeAnimator = actor.GetComponent<HailKeyframeAnimator>();
				if(keyframeAnimator != null)
				{
					keyframeAnimator.Initialize(agentData.DataID);
				}
			}

			//Facing how, I guess.
			if(AISystem.SlotToTeam((int)agentData.Slot) == 1 && agentData.AlwaysFacePlayer == 0)
			{
				// Team 1 units that do not always face the player turn half a turn. Only the other
				// branch adds a range indicator, so these turned previews get none, and neither do
				// CORE agents.
				actor.transform.localEulerAngles = new Vector3(0, 180, 0);
			}
			else if(agentData.AgentType != AIConfig_Entity.AgentTypes.CORE)
			{
				AddRangeIndicator(actor, unitData, agentData.CardID);
			}
			
			// A preview whose name is already stored is not stored again. The UI sound plays only
			// for team 0 previews that are stored.
			if(addToDict && !ProxyActors.ContainsKey(actor.name))
			{
				if(team == 0)
				{
					AudioManager.Instance.PlayFromAudioBank("ui_plop");
				}

				ProxyActors.Add(actor.name, actor);
			}
			
			return actor;
		}

        return null;
	}

    private void MergeTowers(GameObject go)
    {
        // Folds the base and platform meshes of a tower into the base's MeshFilter and hides the
        // platform renderers. King objects match "_base" and "_platform" names; other objects
        // match "towerbase_pirate" and "towerbase_platform". Each transform maps a child into go's
        // local space, so the parts keep their relative placement.
        List<CombineInstance> combineInstanceList = new List<CombineInstance>();

        if (go.name.Contains("_king"))
        {
            var meshFilters = go.GetComponentsInChildren<MeshFilter>();
            MeshFilter myMeshFilter = null;

            for (int i = 0; i < meshFilters.Length; ++i)
            {
                if (meshFilters[i].name.Contains("_base"))
                {
                    CombineInstance combineInst;
                    combineInst = new CombineInstance();
                    combineInst.mesh = meshFilters[i].sharedMesh;
                    combineInst.transform = go.transform.worldToLocalMatrix * meshFilters[i].transform.localToWorldMatrix;

                    combineInstanceList.Add(combineInst);
                    // If several filters match, the last one becomes the merge target.
                    myMeshFilter = meshFilters[i];
                }

                if (meshFilters[i].name.Contains("_platform"))
                {
                    CombineInstance combineInst;
                    combineInst = new CombineInstance();
                    combineInst.mesh = meshFilters[i].sharedMesh;
                    combineInst.transform = go.transform.worldToLocalMatrix * meshFilters[i].transform.localToWorldMatrix;
                    combineInstanceList.Add(combineInst);

                    meshFilters[i].gameObject.GetComponent<MeshRenderer>().enabled = false; // hide the mesh
                }
            }
            if(myMeshFilter != null)
            {
                // Reading .mesh gives this filter its own mesh instance, so the shared asset is
                // not modified. The combined result holds the base mesh itself plus every matched
                // platform.
                myMeshFilter.mesh.CombineMeshes(combineInstanceList.ToArray());
            }
        }
        else
        {
            var meshFilters = go.GetComponentsInChildren<MeshFilter>();
            MeshFilter myMeshFilter = null;

            for (int i = 0; i < meshFilters.Length; ++i)
            {
                if (meshFilters[i].name.Contains("towerbase_pirate"))
                {
                    CombineInstance combineInst;
                    combineInst = new CombineInstance();
                    combineInst.mesh = meshFilters[i].sharedMesh;
                    combineInst.transform = go.transform.worldToLocalMatrix * meshFilters[i].transform.localToWorldMatrix;

                    combineInstanceList.Add(combineInst);
                    myMeshFilter = meshFilters[i];
                }
                else if (meshFilters[i].name.Contains("towerbase_platform"))
                {
                    CombineInstance combineInst;
                    combineInst = new CombineInstance();
                    combineInst.mesh = meshFilters[i].sharedMesh;
                    combineInst.transform = go.transform.worldToLocalMatrix * meshFilters[i].transform.localToWorldMatrix;
                    combineInstanceList.Add(combineInst);

                    meshFilters[i].gameObject.GetComponent<MeshRenderer>().enabled = false; // hide the mesh
                }
            }
            if (myMeshFilter != null)
            {
                myMeshFilter.mesh.CombineMeshes(combineInstanceList.ToArray());
            }
        }
    }

	/// <summary>
	/// Creates an actor from an agent and adds it to the system.
	/// </summary>
	/// <param name="agent">The agent attached to the game object.</param>
	/// <returns>The Created Actor.</returns>
	public HailActor CreateActor(AIAgent agent)
	{
		// Returns null when the agent already has an actor or its unit model is unknown, so
		// callers that use the result must expect null.
		if(Actors.ContainsKey(agent))
		{
			return null;
		}

		IntVector2 pos = agent.Registers.GetPosition();

		UnitModel unitModel = GamedataManager.Instance.Gamedata.Units.GetUnitModelByID(agent.Registers.Data.DataID);
		if(unitModel == null)
		{
			return null;
		}

		CardModel cardModel = GamedataManager.Instance.Gamedata.Cards.GetCardModelByID(agent.Registers.Data.CardID);

		Vector3 position;
		HailGame.PositionToWorld(pos, out position);

		// Team 0 belongs to the local player, and any other team to the opponent.
		HailPlayer owningPlayer = AISystem.SlotToTeam(agent.Registers.Slot) == 0 ? HailGame.Instance.Player : HailGame.Instance.Opponent;
		
		GameObject p = null;
		GameObject actor = null;

		// Matches the proxy name from CreateProxyActor. A preview placed at the same simulation
		// coordinates is reused and removed from ProxyActors.
		string proxyKey = agent.DataID + "_" + pos.X + "_" + pos.Y;

		//We preloaded an actor from our renderings, so grab it first.
		if(ProxyActors.ContainsKey(proxyKey))
		{
			actor = ProxyActors[proxyKey];
			ProxyActors.Remove(proxyKey);
		}
		else
		{
            string prefabName = GetPrefabFromCharacter(unitModel);

			p = LoadActor(prefabName);
			if(p != null)
				position.y = p.transform.position.y;
			
			if(p != null)
			{
				actor = GrabActor(p, position, Quaternion.identity);
			}
		}

		// If neither a preview nor a prefab is available, a plain cube stands in, so the agent
		// still gets an actor.
		if(actor == null)
		{
			actor = GameObject.CreatePrimitive(PrimitiveType.Cube);
		}
		
		// Every actor becomes a child of this manager's transform.
		actor.transform.SetParent(transform);

		HailKeyframeAnimator keyframeAnimator = actor.GetComponent<HailKeyframeAnimator>();
		if(keyframeAnimator != null)
		{
			keyframeAnimator.Initialize(agent.DataID);
		}

		HailActor component = actor.AddComponent<HailActor>();
		component.Init( agent );

		// Towers get the team material override on every renderer, inactive ones included, and
		// their base mesh swapped according to the scene.
		if(cardModel.CardType == GameplayCommon.CardTypes.TOWER)
		{
			//Handle tower team colors
			int team = BELNEZA.Simulation.AISystem.SlotToTeam(component.Agent.Registers.Slot);
			var renderers = actor.GetComponentsInChildren<Renderer>(true);
			foreach(var renderer in renderers)
			{
				MaterialOverrideMixer.SetTeam(renderer, team);
			}

            GameObject towerPlatform = BELNEZA.Keystone.Utils.FindGameObject("towerbase_pirate", actor, false, true);
            if(towerPlatform != null)
            {
                MeshFilter meshFilter = towerPlatform.GetComponent<MeshFilter>();
                MeshRenderer meshRenderer = towerPlatform.GetComponent<MeshRenderer>();
                string scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
                var sceneSplit = scene.Replace("_merged", string.Empty).Split('_');
                // The third underscore-separated part of the scene name picks the base. Example:
                // "arena_01_desert_merged" loads
                // "Characters_Bundle/Tower_Base/Towerbase_desert.prefab". Its mesh and material
                // replace the platform's only if the loaded object has a MeshFilter.
                string path = "Characters_Bundle/Tower_Base/Towerbase_" + sceneSplit[2] + ".prefab";
                var bundle = AssetManager.Instance.LoadAsset(path, AssetManager.AssetStorage.TEMPORARY) as GameObject;
                if(bundle != null && bundle.GetComponent<MeshFilter>() != null)
                {
                    meshFilter.sharedMesh = bundle.GetComponent<MeshFilter>().sharedMesh;
                    meshRenderer.sharedMaterial = bundle.GetComponent<MeshRenderer>().sharedMaterial;
                }
            }

        if(agent.Registers.Objective == AIConfig_Entity.ObjectiveTypes.KING)
            {
                // King towers are stored in kingTowerList by slot, which GetKingTowerActor reads
                // back.
                kingTowerList[agent.Registers.Slot] = component;
            }

			// The character is preloaded only for a freshly loaded prefab; a reused preview leaves
			// p null.
			if(p != null)
				owningPlayer.PreloadCharacter(p.name);
		}

        Actors.Add(agent, component);
		
		// Linked melee units face their parent, and the sign of each coordinate difference picks
		// one of eight headings. Example: parent at (5,3) and agent at (4,5) give deltaX 1 and
		// deltaY -1, so rotation 135. When both positions are equal, rotation stays 0.
		if(!string.IsNullOrEmpty(component.Agent.Registers.LinkedParentAgentID) && component.Agent.Registers.Data.AgentType == AIConfig_Entity.AgentTypes.MELEE) //Orient linked ninjas by their parents
		{
			AIRegisters parentAgentRegisters = AISystem.Instance.GetAgentRegFromID(component.Agent.Registers.LinkedParentAgentID);
			float rotation = 0;
			if(parentAgentRegisters != null)
			{
				int deltaX = Math.Sign(parentAgentRegisters.PosX - component.Agent.Registers.PosX);
				int deltaY = Math.Sign(parentAgentRegisters.PosY - component.Agent.Registers.PosY);
				if(deltaX == 0)
				{
					if(deltaY == -1) //directly behind
						rotation = 180;
				}
				else if(deltaY == -1)
				{
					if(deltaX == -1) // to the bottom left
						rotation = 225;
					else // to the bottom right
						rotation = 135;
				}
				else if(deltaY == 1)
				{
					if(deltaX == -1) // to the top left
						rotation = 315;
					else // to the top right
						rotation = 45;
				}
				else
				{
					if(deltaX == -1) //directly to the left
						rotation = -90;
					else //directly to the right
						rotation = 90;
				}
			}
			component.gameObject.transform.localEulerAngles = new Vector3(0, rotation, 0);
		}
        else if (AISystem.SlotToTeam(component.Agent.Registers.Slot) == 1 && component.Agent.Registers.Data.AlwaysFacePlayer == 0)
		{
			// Only one branch of this chain runs, so a linked melee unit or a turned team 1 unit
			// skips the spell and building indicator handling below.
			component.gameObject.transform.localEulerAngles = new Vector3(0, 180, 0);
		}
		else if(cardModel.CardType == GameplayCommon.CardTypes.SPELL)
		{
			// The preview's range indicator is handed to the spell agent and dropped from the map,
			// so it no longer counts as a placement proxy.
			if(_proxyRangeIndicatorsByCardId.ContainsKey(cardModel.ID))
			{
				_proxyRangeIndicatorsByCardId[cardModel.ID].RegisterRangeIndicator(agent);
				_proxyRangeIndicatorsByCardId.Remove(cardModel.ID);
			}
		}
		else if(cardModel.CardType == GameplayCommon.CardTypes.BUILDING)
		{
			if(_proxyRangeIndicatorsByCardId.ContainsKey(cardModel.ID))
			{
				// For buildings, the preview indicator is cleaned up once the real building
				// exists.
				_proxyRangeIndicatorsByCardId[cardModel.ID].CleanUp();
				_proxyRangeIndicatorsByCardId.Remove(cardModel.ID);
			}
		}

		// Actors created during a fast update start hidden, except kings; ShowAllActors(true)
		// reveals them when catch-up ends.
		if(ActorManager.Instance.IsFastUpdating && agent.Registers.Objective != AIConfig_Entity.ObjectiveTypes.KING)
		{
			component.ToggleRenders(false);
		}

		return component;
	}

	/// <summary>
	/// Toggles a proxy preview mesh.
	/// </summary>
	/// <param name="cardId">The Id of the card to examine.</param>
	/// <param name="on">Turn on or off.</param>
	public void ToggleProxyIndicator(string cardId, bool on)
	{
		// Does nothing for an unknown card id.
		if(_proxyRangeIndicatorsByCardId.ContainsKey(cardId))
		{
			_proxyRangeIndicatorsByCardId[cardId].Toggle(on);
		}	
	}

	/// <summary>
	/// Checks if a proxy indicator is active.
	/// </summary>
	/// <param name="cardId">The Id of the card to examine.</param>
	/// <returns>Proxy status.</returns>
	public bool GetProxyIndicatorActive(string cardId)
	{
		if(_proxyRangeIndicatorsByCardId.ContainsKey(cardId))
		{
			// Uses activeInHierarchy, so an indicator under an inactive parent counts as inactive.
			return _proxyRangeIndicatorsByCardId[cardId].gameObject.activeInHierarchy;
		}

		return false;
	}

	/// <summary>
	/// Cleans up deployment range indicator on the end movement.
	/// </summary>
	public void CancelUnitPlacement(string cardId)
	{
		if(_proxyRangeIndicatorsByCardId.ContainsKey(cardId))
		{
			// Destroys the indicator object and forgets it; entries in ProxyActors are left
			// untouched.
			Destroy(_proxyRangeIndicatorsByCardId[cardId].gameObject);
			_proxyRangeIndicatorsByCardId.Remove(cardId);
		}
	}

	/// <summary>
	/// Cleans up all range indicators
	/// </summary>
	public void CancelAllUnitPlacements()
	{
		// Keys are copied first because CancelUnitPlacement removes entries, which would break a
		// live key enumeration.
		List<string> keys = _proxyRangeIndicatorsByCardId.Keys.ToList();
		for(int i = 0; i < keys.Count; ++i)
		{
			CancelUnitPlacement(keys[i]);
		}
	}

	/// <summary>
	/// Adds a range indicator to a game object.
	/// </summary>
	/// <param name="parent">The object to add the range indicators to.</param>
	/// <param name="unit">The unit whose range is shown.</param>
	/// <param name="cardId">The Id of the card the indicator belongs to.</param>
	private void AddRangeIndicator(GameObject parent, UnitData unit, string cardId)
	{
		string rangeIndicatorPrefabName = unit.Model.RangeIndicatorPrefab;
		// A diameter of zero means no indicator is shown at all.
		float rangeDiameter = GetRangeDiameter(unit.Data);
		if (rangeDiameter == 0)
			return;
		
		// An empty prefab name falls back to the spell base indicator.
		if (string.IsNullOrEmpty(rangeIndicatorPrefabName))
			rangeIndicatorPrefabName = "spell_base";

		UnitRangeIndicatorController instance = null;

		// Several units from one card share a single indicator, and each call re-points it to the
		// latest parent.
		if(_proxyRangeIndicatorsByCardId.ContainsKey(cardId))
		{
			instance = _proxyRangeIndicatorsByCardId[cardId];
		}
		else
		{
			instance = UIPrefabsManager.Load<UnitRangeIndicatorController>("Hail/1.0_Battle/Indicators/pf_ui_indicator_" + rangeIndicatorPrefabName);
			_proxyRangeIndicatorsByCardId.Add(cardId, instance);
		}

		//Due to an issue with the artist's model, the rect ranges do not need to be inited in the code (width and height are set from the arena value in prefab)
		if(rangeIndicatorPrefabName != "spell_rect")
			instance.Init(rangeDiameter, false);

		// The indicator follows the parent through OriginalTransform, with zero local offset and
		// rotation.
		instance.OriginalTransform = parent.transform;
		instance.transform.localPosition = Vector3.zero;
		instance.transform.localEulerAngles = Vector3.zero;
	}

	/// <summary>
	/// Consolidate the different range diamters, since the artist uses different terms between 
	/// the Unity prefab and in the Google doc.
	/// </summary>
	private float GetRangeDiameter(AgentData data)
	{
		// The first positive value in priority order wins. For projectiles: death damage, spawn
		// damage, splash, then transformation. For NPCs: Range plus half of Size (e.g. Range 5000
		// and Size 1000 give 5500), otherwise death damage, spawn damage, then splash. Any other
		// move type, or no positive value, gives 0.
		if (data == null)
			return 0;
		
		//Spell
        if (data.MoveType == AIConfig_Entity.MoveTypes.PROJECTILE)
		{
			if(data.DeathDamageDiameter > 0)
				return data.DeathDamageDiameter;

			else if(data.SpawnDamageDiameter > 0)
				return data.SpawnDamageDiameter;

			else if(data.SplashDiameter > 0)
				return data.SplashDiameter;

			else if(data.TransformationDiameter > 0)
				return data.TransformationDiameter;
		}
		
		//Troop
        if (data.MoveType == AIConfig_Entity.MoveTypes.NPC)
		{
			if(data.Range > 0)
				return data.Range + data.Size/2f;
		
			//Some new ones that don't use range anymore.
			if(data.DeathDamageDiameter > 0)
				return data.DeathDamageDiameter;

			else if(data.SpawnDamageDiameter > 0)
				return data.SpawnDamageDiameter;

			else if(data.SplashDiameter > 0)
				return data.SplashDiameter;
		}

		return 0;
	}

    public void ShowLowConnectivityIndicator()
    {
        // Restarts instead of stacking. The previous coroutine may be stopped mid-wait with the
        // view still shown, so the view is hidden before a new 3 second display begins.
        if(_desyncRoutine != null)
            StopCoroutine(_desyncRoutine);
        WindowsManager.HideLoading(LoadingViewType.DESYNC);

        _desyncRoutine = StartCoroutine(ShowDesyncRoutine());
    }

    /// <summary>
    /// Shows the desync view for three seconds, then hides it.
    /// </summary>
    private IEnumerator ShowDesyncRoutine()
    {
        WindowsManager.ShowLoading(LoadingViewType.DESYNC, false, false);
        yield return new WaitForSeconds(3);
        WindowsManager.HideLoading(LoadingViewType.DESYNC);
    }

	public HailActor GetKingTowerActor(int slot)
	{
		// The slot must be 0 or 1. The entry is null until CreateActor has created that slot's
		// king.
		return kingTowerList[slot];
	}

	public HailActor GetActor(string id)
	{
		// Returns null when AISystem is absent, the id names no agent, or the agent has no actor.
		AIAgent agent = null;
		if(AISystem.Instance != null)
		{
			agent = AISystem.Instance.GetAgentFromID(id);
		}

		if(agent == null)
			return null;

		if(!Actors.ContainsKey(agent))
		{
			return null;
		}

		return Actors[agent];
	}

	public List<GameObject> Debug_SpawnActor(int x, int y, CardData data, int team = 0)
	{
		// Spawns every unit of a card at one simulation point for the given team. It builds the
		// actors itself and queues a create-agent command at the current tick. Each actor is
		// registered in Actors first, so a SPAWN event for that agent finds it and does not build
		// a second one.
		if(data == null || data.Units == null)
		{
			return new List<GameObject>();
		}

		List<GameObject> actors = new List<GameObject>();

		HailPlayer owningPlayer = team == 0 ? HailGame.Instance.Player : HailGame.Instance.Opponent;

		for(int i = 0; i < data.Units.Count; i++)
		{
			GameObject p = null;
			GameObject actor = null;

			Vector3 position;
			HailGame.PositionToWorld(x, y, out position);

			// Without a card model no prefab is looked up, so the placeholder below is used.
			if(data.Model != null)
			{
				UnitModel unitModel = data.Units[i].Model;
				p = LoadActor(GetPrefabFromCharacter(unitModel));
			}

			if(p != null)
			{
				actor = GrabActor(p, position, Quaternion.identity);
			}
			else
			{
				// The placeholder prefab is loaded into permanent storage, and a cube is used if
				// even that is missing.
				p = AssetManager.Instance.LoadAsset("Characters_Bundle/pf_chr_unit_riot.prefab", AssetManager.AssetStorage.PERMANENT) as GameObject;
				//If a default character is not found to be used as a placeholder, use a cube.
				if(p == null)
				{
					actor = GameObject.CreatePrimitive(PrimitiveType.Cube);
				}
				else
				{
					actor = GrabActor(p, position, Quaternion.identity);
				}
			}
			
			actor.transform.SetParent(transform);

			HailActor component = actor.AddComponent<HailActor>();
			
			AgentData unitData = data.Units[i].Data;
			AIAgent agent = AIAgentFactory.CreateAgent(x, y, team, unitData, false);

			CreateAgentAISystemCommand createAgentCommand = new CreateAgentAISystemCommand(agent, AISystem.Instance.TotalTicks, AISystem.Instance);
			AISystem.Instance.AddAISystemCommand(createAgentCommand);

			component.Init( agent );
			Actors.Add(agent, component);
			
			if(AISystem.SlotToTeam(component.Agent.Registers.Slot) == 1 && component.Agent.Registers.Data.AlwaysFacePlayer == 0)
			{
				component.gameObject.transform.localEulerAngles = new Vector3(0, 180, 0);
			}
			actors.Add(actor);
		}
		
		return actors;
	}

	public void RestoreToServerCommandList(Action<bool> restoredCallback = null)
	{
		// Fetches the match's full command list from the spectate or PvP service and resimulates
		// whatever this client lacks. The callback receives false when a prerequisite is missing,
		// a fetch is already running or the fetch fails, and otherwise receives
		// RestoreToCommandList's result. Both services must exist even though only one is used.
		if(HailGame.Instance == null || HailGame.Instance.GameData == null ||  ClientManager.Instance == null || ClientManager.Instance.SpectateService == null)
		{
            if(restoredCallback != null)
                restoredCallback(false);
            return;
		}

		if(!RestoringCommandList)
		{
			// Set before the request and cleared first in either callback, so ActualFixedUpdate
			// resumes even after an error.
			RestoringCommandList = true;
			if(HailGame.Instance.GameData.GameType == HailGame.GameTypes.SPECTATE)
			{
				ClientManager.Instance.SpectateService.GetMatchCommands((err, commands) =>
				{
					RestoringCommandList = false;
					if(err != null || commands == null)
					{
						if(restoredCallback != null)
							restoredCallback(false);
						return;
					}

					bool restored = RestoreToCommandList(commands.UseCardCommands);
					if(restoredCallback != null)
						restoredCallback(restored);
				});
			}
			else
			{
				ClientManager.Instance.HailPVPService.GetMatchCommands((err, commands) =>
				{
					RestoringCommandList = false;
					if(err != null || commands == null)
					{
						if(restoredCallback != null)
							restoredCallback(false);
						return;
					}

					bool restored = RestoreToCommandList(commands.UseCardCommands);
					if(restoredCallback != null)
						restoredCallback(restored);
				});
			}
		}
		else
		{
			if(restoredCallback != null)
				restoredCallback(false);
		}
	}

	public void RestoreToDebugCommandList()
	{
		// Rebuilds the queued use-card commands as deep copies, appends one more command for the
		// first command's card, and runs them through RestoreToCommandList. At least one use-card
		// command must already be queued, because commandsList[0] is read.
		List<UseCardAISystemCommand> commandsList = new List<UseCardAISystemCommand>();
		var enumerator = AISystem.Instance.commandsDictionary.GetEnumerator();
		while(enumerator.MoveNext())
		{
			List<BaseAISystemCommand> ticksList = enumerator.Current.Value;
			foreach (BaseAISystemCommand command in ticksList)
			{
				if (command is UseCardAISystemCommand)
				{
					UseCardAISystemCommand copyCommand = command as UseCardAISystemCommand;
					commandsList.Add(CompressionHelper.DeepCopy(copyCommand) as UseCardAISystemCommand);
				}
			}
		}
		// Using the constructor order seen in RestoreToCommandList, this is slot 0, level 1, spawn
		// tick 200, delay 30 and position (0, 0).
		commandsList.Add(new UseCardAISystemCommand(0, 1, commandsList[0].CardId, 200, 30, 0, 0, AISystem.Instance));

		RestoreToCommandList(commandsList);
	}

	public bool RestoreToCommandList(List<UseCardAISystemCommand> matchCommands)
	{
		if(matchCommands == null || AIEventManager.Instance == null || AISystem.Instance == null)
			return false;

		// Listeners receive RESET_LOADOUT before any command is compared.
		var resetEvent = new AIEvent(null, AIEvent.AIEventTypes.RESET_LOADOUT, null);
		AIEventManager.Instance.Post(resetEvent);

	    // Starts at the current tick, so the rewind point is never later than now.
	    int earliestTick = AISystem.Instance.TotalTicks;

	    List<UseCardAISystemCommand> missingCommands = new List<UseCardAISystemCommand>();

	    for(int i = 0; i < matchCommands.Count; i++)
		{
			var command = matchCommands[i];
			if(command != null)
			{
				//filter dup commands
				if(!AISystem.Instance.IsDuplicateCommand(command.ActionID))
				{
					// Commands AISystem has already processed are skipped, and the earliest tick
					// among the rest becomes the rewind point. Example: at TotalTicks 500 with new
					// commands at ticks 320 and 410, earliestTick is 320.
					missingCommands.Add(command);

					if(command.Tick < earliestTick)
					{
						earliestTick = command.Tick;
					}
				}
			}
	    }

		if(missingCommands.Count > 0)
		{
			for(int i = 0; i < missingCommands.Count; i++)
			{
				// Each command is rebuilt from its fields and bound to the current AISystem,
				// rather than queueing the received object.
				var originalCommand = missingCommands[i];
				//Recast commands
				var command = new UseCardAISystemCommand(
					originalCommand.Slot,
					originalCommand.Level,
					originalCommand.CardId,
					originalCommand.SpawnTick,
					originalCommand.SpawnDelay,
					originalCommand.PositionX,
					originalCommand.PositionY,
					AISystem.Instance);

				if(!string.IsNullOrEmpty(originalCommand.ActionID))
				{
					command.ActionID = originalCommand.ActionID;
					command.LastActionID = originalCommand.LastActionID;
					// Uses the same integer parse as ProcessPvpAction, and the id is also appended
					// to the state's missed-command list.
					command.ActionIndex = Convert.ToInt32(originalCommand.ActionID);

                    AISystem.State systemState = AISystem.Instance.CurrentState;
                    systemState.MissedUseCardCommandIds += command.ActionID + ",";
				}
				
				//if we have a late command, add it as late, so resimulate works
				AISystem.Instance.AddAISystemDelayedCommand(command);
			}
			// Rewinds to the newest snapshot before earliestTick. True is still returned when no
			// such snapshot exists and ResimulateFromSnapshot restores nothing.
			ResimulateFromSnapshot(earliestTick);
			return true;
		}
		// False means every received command had already been processed.
		return false;
	}

    private void SnapshotGameStateUpdate()
    {
        // Replays never snapshot. While snapshots are paused, capture is skipped only once at
        // least one exists, so a first base snapshot can still be taken.
        if((!_takeSnapshots && _savedGameStateSnapshots.Count > 0) || HailGame.Instance.GameType == HailGame.GameTypes.REPLAY)
            return;

        // The first snapshot is taken as soon as agents exist, then one on every tick divisible by
        // 150, e.g. ticks 150, 300 and 450.
        if((_savedGameStateSnapshots.Count == 0 && AISystem.Instance.Agents.Count > 0) || AISystem.Instance.TotalTicks % 150 == 0)
        {
            var stateSnap = AISystem.Instance.CreateSnapshot();
            var snapBytes = CompressionHelper.CompressObject(stateSnap);
            // Hash holds the Base64 string of the same compressed bytes.
            var snapData = new GameStateSnapshotInfo()
            {
                Tick = AISystem.Instance.TotalTicks,
                Hash = Convert.ToBase64String(snapBytes),
                SnapshotBytes = snapBytes
            };

            _savedGameStateSnapshots.Add(snapData);
            // At most six are kept. A seventh evicts index 1, so the oldest snapshot survives as a
            // base. Example: 1, 150, 300, 450, 600, 750 plus 900 leaves 1, 300, 450, 600, 750,
            // 900.
            if(_savedGameStateSnapshots.Count > 6)
            {
                _savedGameStateSnapshots.RemoveAt(1);
            }
        }
    }

	public void RestoreAISystemState(object snapObj)
	{
		// Expects compressed bytes from SnapshotGameStateUpdate; the as casts give null for any
		// other input.
		var snap = CompressionHelper.DecompressObject(snapObj as byte[]) as AISystem.AISystemSnapshot;
		if(AISystem.Instance != null)
		    AISystem.Instance.RestoreAISystemState(snap);
        
	}

	public void ResimulateFromSnapshot(string json)
	{
		// Discards every actor GameObject, restores AISystem from a serialized state string and
		// starts a hidden fast update, which ActualFixedUpdate ends once it has caught up.
		ShowLowConnectivityIndicator();
					
		TransformedPool.Clear();
		CleanUp();
		// CleanUp cleared shouldTick, so it is set again for replay ticking.
		shouldTick = true;
		// Actors is emptied so CreateActor, which refuses known agents, can build fresh actors for
		// the restored state.
		Actors.Clear();		
		AISystem.Instance.RestoreAISystemState(json);

        BeginFastUpdate();
    }

    public void ResimulateFromSnapshot(int validTick)
    {
        var systemState = AISystem.Instance.CurrentState;
        // Appends "currentTick[?validTick]," to the state's trail, e.g. "540[?320],".
        systemState.RestoreSimTicks += AISystem.Instance.TotalTicks + "[?" + validTick + "],";
        byte[] snapJson = null;
        int latestSnapshotTick = -1;
        // Scans newest to oldest, dropping every snapshot at or after validTick and keeping the
        // newest earlier one. Example: with snapshots at 1, 300, 450 and 600 and validTick 500,
        // tick 600 is dropped and 450 is restored. A snapshot taken exactly at validTick is
        // dropped too.
        for(int i = _savedGameStateSnapshots.Count - 1; i >= 0; i--)
        {
            var snapData = _savedGameStateSnapshots[i];

            if(snapData.Tick >= validTick)
            {
                _savedGameStateSnapshots.RemoveAt(i);
            }
            else if(snapData.Tick < validTick && snapData.Tick > latestSnapshotTick)
            {
                latestSnapshotTick = snapData.Tick;
                snapJson = snapData.SnapshotBytes;
            }
        }

		

        // If no earlier snapshot exists, nothing is restored, although the later snapshots have
        // already been removed.
        if(snapJson != null && snapJson.Length > 0)
        {	
			// Telemetry receives how many ticks are rewound.
			TelemetryManager.Instance.ReportRestoreSnapshot(AISystem.Instance.TotalTicks - latestSnapshotTick);
			
			ShowLowConnectivityIndicator();
			
			TransformedPool.Clear();
			CleanUp();
			shouldTick = true;
			Actors.Clear();
			
			// The fast update starts before the restore, so actors created while restoring start
			// hidden. ActualFixedUpdate's catch-up loop then replays the rewound ticks.
			BeginFastUpdate();
            RestoreAISystemState(snapJson);
        }
    }

	private void BeginFastUpdate()
	{
		// LeanTween errors are silenced while actors are hidden and ticks run in bulk;
		// CompleteFastUpdate turns them back on.
		IsFastUpdating = true;

		// The coroutine hides actors at end of frame, not immediately.
		StartCoroutine(ShowAllActors(false));
		LeanTween.throwErrors = false;
	}

	private void CompleteFastUpdate()
	{
		// The flag is cleared before showing, so actors handled afterwards are treated as being in
		// normal play.
		IsFastUpdating = false;

		LeanTween.throwErrors = true;
		StartCoroutine(ShowAllActors(true));
	}

	public IEnumerator ShowAllActors(bool show)
	{
        //If toggling is disabled, exit.
		if(!_toggleShowActorsOnDesync)
			yield break;
		

		// Everything below runs at end of frame. It requires a GameObject named "MainUI" that has
		// a UILayersController.
		yield return new WaitForEndOfFrame();
        GameObject ui = GameObject.Find("MainUI");
        UILayersController controller = ui.GetComponent<UILayersController>();
        GameObject battleLayer = controller.BattleLayer.gameObject;
		

        if (show)
        {
            if (battleLayer)
            {
                battleLayer.SetActive(true);
            }

            var enumerator = Actors.GetEnumerator();
            while(enumerator.MoveNext())
            {
                HailActor actor = enumerator.Current.Value;
                if(actor.Agent == null)
                    continue;

				if(actor.HealthBarController != null)
				{
					actor.HealthBarController.OnHpUpdate(actor.Agent.Registers.Shield, actor.Agent.Registers.Health);
					actor.HealthBarController.FinishAnimation();
				}
                actor.ToggleRenders(show);
				// Actors with an objective at or below NONE snap to their current position; others
				// keep their transforms.
				if(actor.Agent.Registers.Objective <= AIConfig_Entity.ObjectiveTypes.NONE)
				{
					actor.UpdateActorPositionImmediate();
				}
            }

			//Reenable FX Handling.
			FXManager.Instance.Enable(true);

			// States reached while hidden are sent again as start events now that FX are on, so
			// e.g. a unit that is still frozen or stunned receives STUN_START.
			enumerator = Actors.GetEnumerator();
			while(enumerator.MoveNext())
			{
				HailActor actor = enumerator.Current.Value;

				if(actor.Agent.Registers.Stealth == 1)
				{
					actor.Agent.Registers.SendEvent(AIEvent.AIEventTypes.STEALTH_START);
				}

				if(actor.Agent.Registers.Charge == 1)
				{
					actor.Agent.Registers.SendEvent(AIEvent.AIEventTypes.CHARGE_START);
				}

				if(actor.Agent.Registers.FreezeCount > 0 || actor.Agent.Registers.StunCount > 0)
				{
					actor.Agent.Registers.SendEvent(AIEvent.AIEventTypes.STUN_START);
				}
			}


        }
        else
        {
			if (battleLayer)
			{
				battleLayer.SetActive(false);
			}
			
			var enumerator = Actors.GetEnumerator();

            while(enumerator.MoveNext())
            {
                HailActor actor = enumerator.Current.Value;
				if (actor.Agent == null)
                    continue;

				// King actors stay visible during a fast update, just as CreateActor does not hide
				// kings.
				if (actor.Agent.Registers.Objective == AIConfig_Entity.ObjectiveTypes.KING)
					continue;

                actor.ToggleRenders(show);
            }

			//This line ensures that visual effects are not fired during render cycles 
			FXManager.Instance.Enable(false);
			RenderGlobals.Instance.ResetAllOverrideMixers(); //Cleanup any left over override mixers so fast re-sim can work
        }
    }

	public void CleanUp()
	{
		// Stops replay ticking and destroys every actor's GameObject. Entries in Actors,
		// ProxyActors and TransformedPool stay; the resimulation paths clear Actors and
		// TransformedPool themselves.
		shouldTick = false;

		//Lets loop through all the actors and drop their game objects
		foreach (KeyValuePair<AIAgent, HailActor>  entry in Actors)
		{
			if (entry.Value == null)
			{
				continue;
			}
			
			Destroy(entry.Value.gameObject);
		}
	}

	/// <summary>
	/// Removes an actor given an agent.
	/// </summary>
	/// <param name="agent">The attached agent.</param>
	public void RemoveActor(AIAgent agent)
	{
		// Removes the mapping and the actor's event registrations only; the GameObject is not
		// destroyed here.
		if(!Actors.ContainsKey(agent))
		{
			return;
		}
		
		HailActor hac = Actors[agent];
		Actors.Remove(agent);
		
		AIEventManager.Instance.UnRegisterForAllEvents(hac);
		AIEventManager.Instance.UnregisterAgentEvents(agent, hac);
	}

	public void RunGameEnd(int team)
	{
        // A last client pass brings culling and effects up to the final tick before anything is
        // frozen.
        TickClient();
		if(team == -1) //SPEC-623: Draw should not savage actors
			return;

		List<HailActor> actorsToKill = new List<HailActor>();

		// Every actor is frozen, winners included. Losers whose objective is not NONE are
		// collected, then each plays DEATH and is killed after the loop, so Actors is not changed
		// while being enumerated.
		foreach(HailActor actor in Actors.Values)
		{
			AIRegisters enemyRegisters = actor.Agent.Registers;

			actor.FreezeAnimation();

			if(AISystem.SlotToTeam(enemyRegisters.Slot) == team)
				continue;

			if(enemyRegisters.Objective == AIConfig_Entity.ObjectiveTypes.NONE)
				continue;
		
			actorsToKill.Add(actor);
		}

		foreach(HailActor actor in actorsToKill)
		{
			if(actor.AnimControl != null)
				actor.AnimControl.OnAIEvent(new AIEvent(actor.Agent, AIEvent.AIEventTypes.DEATH, 0));
			actor.Kill();
		}
	}

	/// <summary>
	/// Replaces the actor for a given agent.
	/// </summary>
	/// <param name="agent">The attached agent.</param>
	public void ApplyTransformToActor(AIAgent agent)
	{
		if(Actors.ContainsKey(agent))
		{
			// The current actor is hidden and its animator and health bar are turned off while it
			// waits in TransformedPool.
			HailActor actor = Actors[agent];
			actor.ToggleRenders(false);
			if (actor.AnimControl != null) 
			{
				actor.AnimControl.SetActive(false);
			}

			if(actor.HealthBarController != null)
			{
				actor.HealthBarController.gameObject.SetActive(false);
			}

			// Moving the old actor into the pool and out of Actors lets CreateActor build the
			// transformed actor for the same agent.
			TransformedPool.Add(agent, Actors[agent]);
			Actors.Remove(agent);

			HailActor newActor = CreateActor(agent);

			AudioManager.Instance.PlaySpawnAudio(agent.DataID);
			

			// The new actor's agent has its delays cleared, then it plays SPAWN and spawn audio.
			newActor.Agent.Registers.ClearDelays();
			newActor.AnimControl.OnAIEvent(new AIEvent(actor.Agent, AIEvent.AIEventTypes.SPAWN, null));
		}
	}

	/// <summary>
	/// Returns to original actor for a given agent.
	/// </summary>
	/// <param name="agent">The attached agent.</param>
	public void RevertTransformFromActor(AIAgent agent)
	{
		if(Actors.ContainsKey(agent))
		{
			// The transformed actor plays DEATH and is killed.
			Actors[agent].AnimControl.OnAIEvent(new AIEvent(agent, AIEvent.AIEventTypes.DEATH, null));
			Actors[agent].Kill();
		}
	
		if(TransformedPool.ContainsKey(agent))
		{
			// A pooled original returns to Actors, visible again with its health bar, snapped to
			// position, and its agent restarts in ACT. If nothing was pooled and the agent has no
			// actor, a new actor is created and plays SPAWN.
			Actors.Add(agent, TransformedPool[agent]);
			TransformedPool.Remove(agent);

			HailActor actor = Actors[agent];
			actor.ToggleRenders(true);
			actor.HealthBarController.gameObject.SetActive(true);
			actor.UpdateActorPositionImmediate();
			if (actor.AnimControl != null) 
			{
				actor.AnimControl.SetActive(true);
			}
			actor.Agent.ChangeProgram(AIAgent.ProgramStates.ACT);
		}
		else if(!Actors.ContainsKey(agent))
		{
			HailActor actor = CreateActor(agent);
			if (actor.AnimControl != null) 
			{
				actor.AnimControl.OnAIEvent(new AIEvent(actor.Agent, AIEvent.AIEventTypes.SPAWN, null));
			}
		}
	}

	public void OnAIEvent( AIEvent e )
	{
		if(e == null)
			return;

		switch(e.EventType)
		{
			case AIEvent.AIEventTypes.TRANSFORM:
				ApplyTransformToActor(e.Agent);
			break;
			case AIEvent.AIEventTypes.TRANSFORM_REVERT:
				RevertTransformFromActor(e.Agent);
			break;
			case AIEvent.AIEventTypes.DAMAGE_ORDER:
				// Only orders whose Arg is exactly AIDamageOrder are handled.
				if(e.Arg.GetType() == typeof(AIDamageOrder))
				{
					AIDamageOrder damageOrder = (AIDamageOrder)e.Arg;
					HailAnimator.ScaleUnitConfig scaleConfig = null;

					var enumerator = Actors.GetEnumerator();
					while(enumerator.MoveNext())
					{
                        HailActor actor = enumerator.Current.Value;

						// Only the source's actor contributes FX and scale settings for this
						// order.
						if(damageOrder != null &&
							damageOrder.Source != null &&
							actor.Agent.Registers.AgentID == damageOrder.Source.AgentID)
				        {
				            for(int j = 0; j < actor.AnimControl.FXConfigs.Count; ++j)
				            {
				                HailAnimator.CustomFXConfig customFxConfig = actor.AnimControl.FXConfigs[j];
				                if(customFxConfig.CustomFXPrefab == null)
				                    continue;

				                switch(customFxConfig.LoopType)
				                {
				                    case HailAnimator.CustomFXConfig.LoopTypes.BOOST_DURATION:
				                        // A combo below the source's threshold returns from
				                        // OnAIEvent entirely, so no later FX config and no scale
				                        // config is recorded for this order. Example: Combo 2
				                        // against BoostDurationCombo 3 leaves here.
				                        if(damageOrder.Source.Combo < damageOrder.Source.Data.BoostDurationCombo)
				                            return;
				                        break;
				                    case HailAnimator.CustomFXConfig.LoopTypes.FREEZE_DURATION:
				                        if(damageOrder.Source.Combo < damageOrder.Source.Data.FreezeDurationCombo)
				                            return;
				                        break;
				                    case HailAnimator.CustomFXConfig.LoopTypes.IMMUNE_DURATION:
				                        if(damageOrder.Source.Combo < damageOrder.Source.Data.ImmuneDurationCombo)
				                            return;
				                        break;
				                    case HailAnimator.CustomFXConfig.LoopTypes.SLOW_DURATION:
				                        if(damageOrder.Source.Combo < damageOrder.Source.Data.SlowDurationCombo)
				                            return;
				                        break;
				                    case HailAnimator.CustomFXConfig.LoopTypes.STONE_DURATION:
				                        if(damageOrder.Source.Combo < damageOrder.Source.Data.StoneDurationCombo)
				                            return;
				                        break;
				                    case HailAnimator.CustomFXConfig.LoopTypes.STUN_DURATION:
				                        if(damageOrder.Source.Combo < damageOrder.Source.Data.StunDurationCombo)
				                            return;
				                        break;
				                    case HailAnimator.CustomFXConfig.LoopTypes.WEB_DURATION:
				                        if(damageOrder.Source.Combo < damageOrder.Source.Data.WebDurationCombo)
				                            return;
				                        break;
				                }
				                // A later config for the same damage order replaces an earlier one.
				                CustomEC[damageOrder] = customFxConfig;
				            }

				            if(actor.AnimControl.ScaleUnitOnHit)
				            {
				                scaleConfig = actor.AnimControl.ScaleConfig;
				                // The source's own ScaleConfig object takes this order's stun
				                // duration and is recorded for TickClient.
				                scaleConfig.SetDuration(damageOrder.DamageConfig.StunDuration);
				            }
				        }
				    }

				    if(scaleConfig != null)
				    {
				        ScaleConfigs.Add(damageOrder, scaleConfig);
				    }
				}
			break;
			case AIEvent.AIEventTypes.PRESPAWN:
			break;
			case AIEvent.AIEventTypes.SPAWN:
				if(!Actors.ContainsKey(e.Agent))
				{
					HailActor actor = CreateActor(e.Agent);
					bool lerpInOnSpawn = false;
					if(actor.AnimControl != null)
					{
						// Intro animations are skipped during a fast update, but the SPAWN event
						// still reaches the animator.
						if(!IsFastUpdating)
						{
							if(actor.AnimControl.HasIntroAnimation && actor.AnimControl.IntroState == AIAgent.ProgramStates.SPAWN)
							{
								actor.AnimControl.PlayIntroAnimation();
							}
						}
						
						lerpInOnSpawn = actor.AnimControl.LerpInOnSpawn;
						actor.AnimControl.OnAIEvent(new AIEvent(actor.Agent, AIEvent.AIEventTypes.SPAWN, null));

						UnitModel unitModel = GamedataManager.Instance.Gamedata.Units.GetUnitModelByID(actor.Agent.Registers.Data.DataID);
						// Units with a range indicator prefab get a standalone indicator
						// registered to the agent at spawn.
						if (unitModel != null && !string.IsNullOrEmpty(unitModel.RangeIndicatorPrefab))
						{
							string rangeIndicatorPrefabName = unitModel.RangeIndicatorPrefab;
							UnitRangeIndicatorController rangeIndicator = UIPrefabsManager.Load<UnitRangeIndicatorController>("Hail/1.0_Battle/Indicators/pf_ui_indicator_" + rangeIndicatorPrefabName);
							if (rangeIndicator != null)
							{		
								rangeIndicator.transform.position = actor.transform.position;
								rangeIndicator.RegisterRangeIndicator(e.Agent);
								rangeIndicator.ValidateSpellTimer(e.Agent.Registers);
							}
						}
					}

					// Units marked for it lerp in, passing true only for projectiles; all others
					// play spawn audio instead.
					if(lerpInOnSpawn)
					{
						actor.SpawnLerp(lerpInOnSpawn && actor.Agent.Registers.Data.MoveType == AIConfig_Entity.MoveTypes.PROJECTILE);
					}
					else
					{
						AudioManager.Instance.PlaySpawnAudio(e.Agent.DataID);
					}
				}
			break;
			case AIEvent.AIEventTypes.RESTORE_ACTOR:
				// Recreates an actor for a restored agent together with its range indicator, with
				// no intro, lerp or spawn sound.
				if(!Actors.ContainsKey(e.Agent))
				{
					HailActor actor = CreateActor(e.Agent);
					UnitModel unitModel = GamedataManager.Instance.Gamedata.Units.GetUnitModelByID(actor.Agent.Registers.Data.DataID);
		            if (unitModel != null && !string.IsNullOrEmpty(unitModel.RangeIndicatorPrefab))
		            {
		                string rangeIndicatorPrefabName = unitModel.RangeIndicatorPrefab;
						UnitRangeIndicatorController rangeIndicator = UIPrefabsManager.Load<UnitRangeIndicatorController>("Hail/1.0_Battle/Indicators/pf_ui_indicator_" + rangeIndicatorPrefabName);
						if (rangeIndicator != null)
						{		
							rangeIndicator.transform.position = actor.transform.position;
							rangeIndicator.RegisterRangeIndicator(e.Agent);
							rangeIndicator.ValidateSpellTimer(e.Agent.Registers);
						}
		            }
				}
			break;
			case AIEvent.AIEventTypes.DEPLOY:
				if(!Actors.ContainsKey(e.Agent))
				{
					// During a fast update a deployed agent only gets an actor and a SPAWN event,
					// with no intro, lerp, sound or indicator.
					if(IsFastUpdating)
					{
						HailActor actor = CreateActor(e.Agent);
			            
						if(actor.AnimControl != null)
						{
			                actor.AnimControl.OnAIEvent(new AIEvent(actor.Agent, AIEvent.AIEventTypes.SPAWN, null));
			            }
					}
					else
					{
						HailActor unit = CreateActor(e.Agent);

						// lerpIn stays true when the unit has no animator.
						bool lerpIn = true;
						if(unit.AnimControl != null)
						{
			                if(unit.AnimControl.HasIntroAnimation && unit.AnimControl.IntroState == AIAgent.ProgramStates.DEPLOY)
			                {
								unit.AnimControl.PlayIntroAnimation();
							}

			                unit.AnimControl.OnAIEvent(new AIEvent(unit.Agent, AIEvent.AIEventTypes.DEPLOY, null));
							lerpIn = unit.AnimControl.LerpIn;
			            }

						if(lerpIn)
						{
							unit.SpawnLerp(unit.AnimControl.BuildingLerp);
						}
						else
						{
							AudioManager.Instance.PlaySpawnAudio(unit.Agent.DataID);
						}

						// Projectiles with a positive lifetime get a timed indicator. It is shown
						// for agents not on team 0 in any mode, and for every agent outside PvP
						// and PvE.
						bool isShowingRangeIndicator = e.Agent.Registers.Data.MoveType == AIConfig_Entity.MoveTypes.PROJECTILE && (int)e.Agent.Registers.Data.Lifetime > 0;
						bool isNotMultiplayer = HailGame.Instance.GameType != HailGame.GameTypes.PVP && HailGame.Instance.GameType != HailGame.GameTypes.PVE;
						if (isShowingRangeIndicator)
						{
							bool shouldShowIndicator = AISystem.SlotToTeam(e.Agent.Registers.Slot) != 0 || isNotMultiplayer;
							if (shouldShowIndicator)
							{
								UnitModel unitModel = GamedataManager.Instance.Gamedata.Units.GetUnitModelByID(unit.Agent.Registers.Data.DataID);
								string rangeIndicatorPrefabName = "spell_base";
								if (unitModel != null)
									rangeIndicatorPrefabName = unitModel.RangeIndicatorPrefab;

								UnitRangeIndicatorController rangeIndicator = UIPrefabsManager.Load<UnitRangeIndicatorController>("Hail/1.0_Battle/Indicators/pf_ui_indicator_" + rangeIndicatorPrefabName);			
								if(rangeIndicator != null)
								{		
									rangeIndicator.transform.position = unit.transform.position;
									rangeIndicator.RegisterRangeIndicator(e.Agent);
									rangeIndicator.ValidateSpellTimer(e.Agent.Registers);
								}
							}
						}
					}
				}
			break;
			case AIEvent.AIEventTypes.SPLASH_INDICATOR:
				AIConfig_Splash splashConfig = null;
				// Shows a one-shot splash indicator of splashConfig.Size at the splash point; this
				// is skipped during a fast update.
				if(e.Arg.GetType() == typeof(AIConfig_Splash))
				{
					splashConfig = (AIConfig_Splash)e.Arg;
					if(splashConfig == null)
						return;

						if(IsFastUpdating)
							return;

					UnitRangeIndicatorController splashRangeIndicator = UIPrefabsManager.Load<UnitRangeIndicatorController>("Hail/1.0_Battle/Indicators/pf_ui_indicator_spell_base");
					if(splashRangeIndicator != null)
					{
						splashRangeIndicator.Init(splashConfig.Size, false);
						Vector3 spawnPos;
						HailGame.PositionToWorld(new IntVector2(splashConfig.X, splashConfig.Y), out spawnPos);
						splashRangeIndicator.transform.position = spawnPos;
						splashRangeIndicator.Toggle(true);
						splashRangeIndicator.StartPlayOutToDeath();

					}
				}
			break;
			case AIEvent.AIEventTypes.DEACTIVATE:
			break;
            case AIEvent.AIEventTypes.MISSED_ACTION:
                // A missed action is reported, and with rollback enabled the server command list
                // is fetched. A restore already in progress makes the new request return false at
                // once.
                TelemetryManager.Instance.ReportMissedCommand();
                if(_restoreOnMissedAction)
                {
                    ActorManager.Instance.RestoreToServerCommandList();
                }
            break;
			case AIEvent.AIEventTypes.SHORT_MANA:
				// Counts mana shortfalls on the simulation and reports each one with the match id.
				AISystem.Instance.ShortMana++;
				TelemetryManager.Instance.ReportShortMana(AISystem.Instance.MatchId);
				break;
		}
	}
		
	/// <summary>
	/// Calculates the amount of ticks n damage order's custom FX are valid for.
	/// </summary>
	public static int GetLoopDurationFromDamageOrder(HailAnimator.CustomFXConfig.LoopTypes loopType, AIDamageOrder order)
	{
		// Converts the matching duration field from milliseconds to ticks. Loop types without a
		// case here, such as STONE_DURATION and WEB_DURATION, give 0.
		switch(loopType)
		{
			case HailAnimator.CustomFXConfig.LoopTypes.BOOST_DURATION:
			return AIMath.MilisecondsToTicks(order.DamageConfig.BoostDuration);

			case HailAnimator.CustomFXConfig.LoopTypes.SLOW_DURATION:
			return AIMath.MilisecondsToTicks(order.DamageConfig.SlowDuration);

			case HailAnimator.CustomFXConfig.LoopTypes.STUN_DURATION:
			return AIMath.MilisecondsToTicks(order.DamageConfig.StunDuration);

			case HailAnimator.CustomFXConfig.LoopTypes.IMMUNE_DURATION:
			return AIMath.MilisecondsToTicks(order.DamageConfig.ImmuneDuration);

			case HailAnimator.CustomFXConfig.LoopTypes.FREEZE_DURATION:
			return AIMath.MilisecondsToTicks(order.DamageConfig.FreezeDuration);

			case HailAnimator.CustomFXConfig.LoopTypes.KNOCKBACK_DURATION:
			return AIMath.MilisecondsToTicks(order.DamageConfig.KnockbackDuration);
		}

		return 0;
	}

	/// <summary>
	/// Run when this script is being destroyed.
	/// </summary>
	public void OnDestroy()
	{
		// Hides loading views this manager may have left open.
		WindowsManager.HideLoading(LoadingViewType.DESYNC);
		WindowsManager.HideLoading(LoadingViewType.BLOCKING_THROBBER);

		if(AIEventManager.Instance != null )
			AIEventManager.Instance.UnRegisterForAllEvents( this );
	}

	#endregion
	
	/// <summary>
	/// One saved rewind point: the tick it was taken on, the compressed state bytes and their
	/// Base64 text.
	/// </summary>
	public class GameStateSnapshotInfo
	{
		public int Tick;
		public string Hash;
		public byte[] SnapshotBytes;
	}

    /// <summary>
    /// Static, so all instances share it. OnConnectionDropped clears it; Init and connection
    /// recovery set it again.
    /// </summary>
    public static bool _takeSnapshots = true;
}
