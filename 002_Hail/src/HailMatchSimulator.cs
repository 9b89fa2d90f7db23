/*
 * Replays recorded match commands through AISystem and checks the results for desyncs.
 * SimulateMatch stores both players' data and starts TestConsistency, which compares the two
 * command lists and then replays each player's data in turn, comparing agent registers tick by
 * tick. SimulateWithServerData replays one player's data and compares each tick's snapshot MD5
 * with the server's hash for that tick. The AISystem calls back into this object as its profiler
 * (ShouldTakeSnapshot, PublishSnapshot), and PublishSnapshot picks a check from simulationStage.
 * The coroutines and these callbacks share _aiSys, tickCount, the snapshot dictionaries and the
 * _endMatch/_threwDsync flags, so a Simulate method must set the inputs before its coroutine runs.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System;

using UnityEngine;
using BELNEZA.Simulation;
using Newtonsoft.Json;
using static BELNEZA.Simulation.AISystem;

public class HailMatchSimulator : IAISystemProfiler, IAIEventListener
{
    private enum SimulationTestType
    {
        DETERMINISTIC_CHECK, P1_P2_CONSISTENCY_CHECK, COMPARE_WITH_SERVER
    }
    /// <summary>
    /// TestConsistencyWithServerData and TestConsistency set this when they start, and
    /// PublishSnapshot routes each snapshot by its current value.
    /// </summary>
    private SimulationTestType simulationStage = SimulationTestType.COMPARE_WITH_SERVER;
	/// <summary>
	/// Set by FlagDesync; stays -1 when no tick is passed.
	/// </summary>
	private int _desyncAtTick = -1;
	/// <summary>
	/// Tick window from SimulateMatch; -1 means no bound, and ShouldTakeSnapshot applies the window
	/// only when either bound is above zero.
	/// </summary>
	int _tickMin = -1;
	int _tickMax = -1;
	/// <summary>
	/// Agent whose registers are captured in NormalizeAgentsAndCompare and handed to the AI logger
	/// in ShouldTakeSnapshot.
	/// </summary>
	private string _logAgentID = String.Empty;

	IGameDataProvider _GamedataProvider;

	/// <summary>
	/// Holds the ClientSlot of the data being replayed; ShouldNormalize mirrors registers whenever
	/// it differs from NormalizeToSlot, so slot 0 is compared as-is and slot 1 is mirrored.
	/// </summary>
	private int CurrentSlot = -1;
	private int NormalizeToSlot = 0;

	public HailMatchSimulator ()
    {
        _GamedataProvider = new AISystemClientGameDataProvider();
    }

    HailMode.HailData _dataP1;
    HailMode.HailData _dataP2;
    Dictionary<int, string> _serverSimulationHashesPerTick;
    Action<int, AISystemSnapshotDescription> _desyncFoundCallback;

    public void SimulateMatch(MonoBehaviour mono, HailMode.HailData dataP1, HailMode.HailData dataP2, int tickMin, int tickMax, string logAgentID = "")
	{
        _dataP1 = dataP1;
        _dataP2 = dataP2;
		_tickMin = tickMin;
		_tickMax = tickMax;
		_logAgentID = logAgentID;
		mono.StartCoroutine(TestConsistency());
	}

    public void SimulateWithServerData(MonoBehaviour mono, HailMode.HailData dataP1, Dictionary<int, string> serverSimulationHashesPerTick, Action<int,AISystemSnapshotDescription> desyncFound)
    {
        _dataP1 = dataP1;
        _serverSimulationHashesPerTick = serverSimulationHashesPerTick;
        _desyncFoundCallback = desyncFound;
        mono.StartCoroutine(TestConsistencyWithServerData());
    }

    AISystem _aiSys;
    bool _endMatch = false;
    bool _threwDsync = false;
    /// <summary>
    /// Builds a fresh AISystem for player 1's match, loads its commands and ticks until the match
    /// is over or _endMatch is set, while PublishSnapshot checks each published snapshot against
    /// the server hashes.
    /// </summary>
    public IEnumerator TestConsistencyWithServerData()
    {
        simulationStage = SimulationTestType.COMPARE_WITH_SERVER;
        snapshotDescriptionsPerTick.Clear();

        _aiSys = new AISystem(_GamedataProvider, false, false, _dataP1.MatchId,false);
        // The replay runs from the recording client's slot.
        _aiSys.LocalPriority = _dataP1.ClientSlot;
        _aiSys.LoadSerializedCommands(_dataP1.SerializedCommands);
        // Registering lets the system ask ShouldTakeSnapshot and report snapshots through
        // PublishSnapshot.
        _aiSys.RegisterProfiler(this);
        _endMatch = false;
        _threwDsync = false;
        while (!_aiSys.MatchOver && !_endMatch)
        {
            _aiSys.Tick();
            // Yields a frame whenever TotalTicks is a multiple of 150 (150, 300, ...), so a long
            // replay is spread over frames.
            if (AISystem.Instance.TotalTicks % 150 == 0)
                yield return null;
            if (_threwDsync)
            {
                break;
            }
        }
        // If the server sent more tick hashes than the replay produced, for example 1200 hashes
        // against 1100 ticks, tick 1100 is reported; the snapshot passed is null when none was
        // stored.
        if (!_threwDsync && _serverSimulationHashesPerTick.Count > _aiSys.TotalTicks)
        {
            if (_desyncFoundCallback != null)
            {
                // The coroutine runs on the main thread, so the callback is called directly with
                // the last snapshot the replay took.
                _desyncFoundCallback(_aiSys.TotalTicks, snapshotDescriptionsPerTick.Values.LastOrDefault());
                // Cleared so the callback fires at most once per run, as in the queued mismatch
                // path.
                _desyncFoundCallback = null;
            }
            FlagDesync("Dsync - Server has more ticks to evaluate " + _serverSimulationHashesPerTick.Count + " vs " + _aiSys.TotalTicks);
        }
    }

    /// <summary>
    /// Replays player 1's data three times into fresh AISystem instances registered with this
    /// profiler, stopping a run early if _threwDsync is set.
    /// </summary>
    private void TestDeterminism(HailMode.HailData dataP1, HailMode.HailData dataP2)
    {

        snapshotsPerTick.Clear();
        snapshotDescriptionsPerTick.Clear();
        //Simulate Multiple times to check for a consistent result
        for (int i = 0; i < 3; i++)
        {
            // This local shadows the _aiSys field, so code that reads the field still sees the
            // system assigned before.
            AISystem _aiSys = new AISystem(_GamedataProvider, true,false, _dataP1.MatchId,false);
            _aiSys.LocalPriority = dataP1.ClientSlot;
            _aiSys.LoadSerializedCommands(dataP1.SerializedCommands);
            _aiSys.RegisterProfiler(this);
            while (!_aiSys.MatchOver)
            {
                _aiSys.Tick();
                if (_threwDsync)
                {
                    break;
                }
            }
            simulations++;
        }
    }

    /// <summary>
    /// Tests for p1 and p2 states. Calculate sims for each other and compares final states
    /// </summary>
    private IEnumerator TestConsistency()
    {
        // Clearing here lets the first replay fill snapshotsPerTick and the second compare against
        // it.
        simulationStage = SimulationTestType.P1_P2_CONSISTENCY_CHECK;
        snapshotsPerTick.Clear();
        snapshotDescriptionsPerTick.Clear();

		CurrentSlot = -1;

		List<BaseAISystemCommand> p1Commands = _dataP1.SerializedCommands;
        List<BaseAISystemCommand> p2Commands = _dataP2.SerializedCommands;
        // Both lists are sorted by tick so that index i pairs commands issued at the same point.
        p1Commands.Sort((x, y) =>
        {
            return x.Tick.CompareTo(y.Tick);
        });
        p2Commands.Sort((x, y) =>
        {
            return x.Tick.CompareTo(y.Tick);
        });
        if (p1Commands.Count != p2Commands.Count)
        {
            FlagDesync("Dsync! - Commands Don't Match " + p1Commands.Count + " " + p2Commands.Count);
        }


        // Iterates up to the shorter list; a count mismatch is flagged but does not stop this
        // loop.
        for (int i=0;i< p1Commands.Count && i < p2Commands.Count;i++)
        {
            // Only pairs where both entries are UseCard commands are compared; other command types
            // are skipped.
            UseCardAISystemCommand cmd1 = p1Commands[i] as UseCardAISystemCommand;
            UseCardAISystemCommand cmd2 = p2Commands[i] as UseCardAISystemCommand;
            if (cmd1 != null && cmd2 != null)
            {
                if (cmd1.CardId != cmd2.CardId || cmd1.Tick != cmd2.Tick)
                {
                    FlagDesync("Dsync! - Cards Don't Match " + cmd1.CardId + " " + cmd1.Tick);
                    FlagDesync("                           " + cmd2.CardId + " " + cmd2.Tick);
                }
            }
        }

        if(_threwDsync)
        {
            yield break;
        }

        int simulations = 0;
        //Simulate Multiple times to check for a consistent result
        for (int i = 0; i < 2; i++)
        {
            // When player 1's slot is 1, P2's data is replayed first and P1's second; otherwise P1
            // goes first, then P2. With P1 in slot 1 and P2 in slot 0, pass 0 stores slot-0
            // snapshots unchanged and pass 1 mirrors slot 1 against them.
            HailMode.HailData data = (i == 0) ? (_dataP1.ClientSlot == 1) ? _dataP2 : _dataP1 : ((i==1) ? (_dataP1.ClientSlot == 1) ? _dataP1 : _dataP2 : _dataP1);
			// Read by ShouldNormalize during the snapshot comparisons of this pass.
			CurrentSlot = data.ClientSlot;

            _aiSys = new AISystem(_GamedataProvider,true,false, data.MatchId,false);
            _aiSys.LocalPriority = data.ClientSlot;
            _aiSys.LoadSerializedCommands(data.SerializedCommands);
            _aiSys.RegisterProfiler(this);

			// Registered only for the duration of this pass; OnAIEvent receives the events.
			AIEventManager.Instance.RegisterForAllEvents (this);

			// Counts ticks of this pass; ShouldTakeSnapshot reads it to apply the tick window.
			tickCount = 0;
            while (!_aiSys.MatchOver)
            {
                _aiSys.Tick();
				tickCount++;
                if (AISystem.Instance.TotalTicks % 150 == 0)
                    yield return null;
				// With no upper bound the pass stops on a server-style desync flag; with _tickMax
				// above zero it stops once tickCount reaches it, e.g. at 500 when _tickMax is 500;
				// with _tickMax 0 it runs to MatchOver.
				if (_tickMax < 0)
				{
                    if (_threwDsync)
					    break;
				}
				else
				{
					if(_tickMax > 0 && tickCount >= _tickMax)
						break;
				}
                // Together with the yield above, this gives one tick per frame plus an extra frame
                // at every 150th tick.
                yield return null;
            }

			AIEventManager.Instance.UnRegisterForAllEvents (this);

            foreach (var agent in _aiSys.Agents)
            {
                if(agent.Value.Registers.Objective>0)
                {
                }
            }
            // Logs are saved under a key made of the slot, an underscore and the MatchId, so the
            // two passes write separate entries.
            string logs = JsonConvert.SerializeObject(_aiSys.LambdaLogs, Newtonsoft.Json.Formatting.Indented);
            HailGame.SaveGame(data.ClientSlot + "_" + data.MatchId, logs);

            simulations++;
        }
    }

    /// <summary>
    /// Keyed by tick; descriptions serve the server and determinism checks, deserialized snapshots
    /// serve the consistency check.
    /// </summary>
    Dictionary<int, AISystemSnapshotDescription> snapshotDescriptionsPerTick = new Dictionary<int, AISystemSnapshotDescription>();
    Dictionary<int, AISystemSnapshot> snapshotsPerTick = new Dictionary<int, AISystemSnapshot>();
    void IAISystemProfiler.PublishSnapshot(AISystemSnapshotDescription description, int currentTick)
    {
        if(simulationStage==SimulationTestType.DETERMINISTIC_CHECK)
        {
            AnalizeTickForDeterminism(description, currentTick);
        }
        else if(simulationStage == SimulationTestType.P1_P2_CONSISTENCY_CHECK)
        {
            AnalizeTickForConsistency(description, currentTick);
        }else if (simulationStage == SimulationTestType.COMPARE_WITH_SERVER)
        {
            // Only the first description for a tick is checked; later ones for the same tick are
            // ignored.
            if(!snapshotDescriptionsPerTick.ContainsKey(currentTick))
            {
                snapshotDescriptionsPerTick.Add(currentTick, description);
                // A tick with no server hash counts as a mismatch.
                string serverSnapshot;
                _serverSimulationHashesPerTick.TryGetValue(currentTick, out serverSnapshot);
                if(!description.snapshotMD5.Equals(serverSnapshot))
                {
                    // Setting both flags makes TestConsistencyWithServerData break out after this
                    // tick.
                    _endMatch = true;
                    _threwDsync = true;
                    if(_desyncFoundCallback != null)
                    {
                        // The callback runs through MainThreadManager's queue and is cleared
                        // inside that action; currentTick and description are captured by the
                        // lambda.
                        MainThreadManager.Instance.QueueEvent(() =>
                        {
                            _desyncFoundCallback(currentTick, description);
                            _desyncFoundCallback = null;
                        });
                    }
					FlagDesync("DESYNC AT TICK " + currentTick + "; CLIENT: "+description.snapshotMD5+", SERVER: "+serverSnapshot, currentTick);
				}
            }
        }
    }

    /// <summary>
    /// Keeps the first description seen for each tick and compares the snapshotHash of any later
    /// description for that tick against it.
    /// </summary>
    void AnalizeTickForDeterminism(AISystemSnapshotDescription description, int currentTick)
    {
        if (!snapshotDescriptionsPerTick.ContainsKey(currentTick))
        {
            snapshotDescriptionsPerTick.Add(currentTick, description);
        }
        else
        {
            //Already a snapshot at tick check for consistency!
            if (snapshotDescriptionsPerTick[currentTick].snapshotHash != description.snapshotHash)
            {
                return;
            }
        }
    }
    /// <summary>
    /// Deserializes the JSON snapshot on every call; the first pass stores it, and a later pass at
    /// the same tick compares against the stored one.
    /// </summary>
    void AnalizeTickForConsistency(AISystemSnapshotDescription description, int currentTick)
    {
        AISystemSnapshot currentSnapshot = JsonConvert.DeserializeObject<AISystemSnapshot>(description.serializedSnapshot);
        if (!snapshotsPerTick.ContainsKey(currentTick))
        {
            snapshotsPerTick.Add(currentTick, currentSnapshot);
        }
        else
        {
            //Already a snapshot at tick check for consistency!
            AISystemSnapshot prevSnapshot = snapshotsPerTick[currentTick];
            AnalizeSnapshots(prevSnapshot, currentSnapshot);
        }
    }
    void AnalizeSnapshots(AISystemSnapshot snap1, AISystemSnapshot snap2)
    {
        bool equals = CompareSnapshotAgents(snap1.agents, snap2.agents);
    }
    /// <summary>
    /// Keys in prevAgents that are absent from currentAgents are flagged; keys present only in
    /// currentAgents surface through the count check.
    /// </summary>
    bool CompareSnapshotAgents(Dictionary <string,AIAgent> prevAgents, Dictionary <string, AIAgent> currentAgents)
    {
        bool equals = true;
        // A count mismatch is flagged but comparison continues over the shorter list.
        if (prevAgents.Count != currentAgents.Count)
        {
            FlagDesync("Dsync at " + _aiSys.TotalTicks + " - Agents don't match " + prevAgents.Count + " " + currentAgents.Count);
            equals = false;
        }
        foreach (KeyValuePair<string, AIAgent> agent in prevAgents)
        {
            if (!currentAgents.ContainsKey(agent.Key))
            {
                FlagDesync("Dsync at " + _aiSys.TotalTicks + " - Agent missing " + agent.Key);
                equals = false;
            }
        }

        // Both lists are sorted by AgentIndex so agents pair by index rather than by dictionary
        // order.
        List<AIAgent> prevOrderedAgents = prevAgents.Values.ToList();
        prevOrderedAgents.Sort((x, y) =>
        {
            return x.Registers.AgentIndex.CompareTo(y.Registers.AgentIndex);
        });
        List<AIAgent> curOrderedAgents = currentAgents.Values.ToList();
        curOrderedAgents.Sort((x, y) =>
        {
            return x.Registers.AgentIndex.CompareTo(y.Registers.AgentIndex);
        });

        for (int i = 0; i < prevOrderedAgents.Count && i < curOrderedAgents.Count; i++)
        {
            equals = NormalizeAgentsAndCompare(prevOrderedAgents[i], curOrderedAgents[i]);
        }
        return equals;
    }


    int tickCount = 0;
    int simulations = 0;
	AIRegisters _logAgentRegA;
	AIRegisters _logAgentRegB;
	/// <summary>
	/// Agents whose Objective is nonzero on both sides count as equal without comparison; otherwise
	/// the current agent is mirrored if its slot needs it and the register fields are compared.
	/// </summary>
	bool NormalizeAgentsAndCompare(AIAgent prevAgent,AIAgent currentAgent)
    {
		if (_aiSys.AILoggerEnabled)
		{
			if (prevAgent.AgentID == _logAgentID)
			{
				_logAgentRegA = prevAgent.Registers;
				_logAgentRegB = currentAgent.Registers;
				var A = JsonConvert.SerializeObject (_logAgentRegA);
				var B = JsonConvert.SerializeObject (_logAgentRegB);
			}
		}

        if (prevAgent.Registers.Objective != 0 && currentAgent.Registers.Objective != 0)
        {
            return true;
        }

        // Mirroring changes currentAgent.Registers in place, which touches only the freshly
        // deserialized snapshot, because AnalizeTickForConsistency does not store it when the tick
        // already exists.
        if (ShouldNormalize())
            NormalizeRegisters(currentAgent.Registers);

        bool registersEqual = RegistersAreEqual(prevAgent.Registers, currentAgent.Registers);
        return registersEqual;
    }

    /// <summary>
    /// Mirrors position and negates movement, e.g. PosX 5000, PosY 10000, MoveX 3 become 13000,
    /// 22000, -3.
    /// </summary>
    void NormalizeRegisters(AIRegisters registers)
    {
        registers.PosX = 18000 - registers.PosX;
        registers.PosY = 32000 - registers.PosY;
        registers.MoveX *= -1;
        registers.MoveY *= -1;
    }

    /// <summary>
    /// On inequality, flags the agent with the field label, tickCount, TotalTicks and both register
    /// sets as JSON.
    /// </summary>
    void ThrowDsync(bool equal, AIRegisters registersA,AIRegisters registersB, string logInfo = "")
    {
        if(!equal)
        {
			string s1 = JsonConvert.SerializeObject (registersA);
			string s2 = JsonConvert.SerializeObject (registersB);
			FlagDesync("Dsync " + registersA.AgentID +" " + logInfo + " "+ tickCount  + " "+_aiSys.TotalTicks + " "+s1 + " "+ s2);
        }
    }
    /// <summary>
    /// Only these eight fields are compared. Because res is chained with &amp;&amp;, it stays false
    /// after the first mismatch, so if PosY differs the PosY check and every later check each call
    /// FlagDesync with their own label.
    /// </summary>
    bool RegistersAreEqual(AIRegisters registersA, AIRegisters registersB)
    {
        bool res = true;
        res = res && registersA.PosX == registersB.PosX;
        ThrowDsync(res, registersA, registersB, "PosX");
        res = res && registersA.PosY == registersB.PosY;
        ThrowDsync(res, registersA, registersB, "PosY");
        res = res && registersA.KDPosX == registersB.KDPosX;
        ThrowDsync(res, registersA, registersB, "KDPosX");
        res = res && registersA.KDPosY == registersB.KDPosY;
        ThrowDsync(res, registersA, registersB, "KDPosY");
        res = res && registersA.MoveX == registersB.MoveX;
        ThrowDsync(res, registersA, registersB, "MoveX");
        res = res && registersA.MoveY == registersB.MoveY;
        ThrowDsync(res, registersA, registersB, "MoveY");
        res = res && registersA.Health == registersB.Health;
        ThrowDsync(res, registersA, registersB, "Health");
		res = res && registersA.RegisteredHealth == registersB.RegisteredHealth;
		ThrowDsync(res, registersA, registersB, "RegisteredHealth");

        return res;
    }


    void IAISystemProfiler.CommandAdded(BaseAISystemCommand command)
    {

    }

    /// <summary>
    /// Also true before any pass, while CurrentSlot is -1.
    /// </summary>
    bool ShouldNormalize()
    {
        return (CurrentSlot != NormalizeToSlot);
    }

    /// <summary>
    /// Records the tick, or -1 by default, and sets _endMatch, which the server-comparison loop
    /// checks before its next tick.
    /// </summary>
    void FlagDesync(string message, int tick=-1)
    {
        _desyncAtTick = tick;
        _endMatch = true;
    }

	/// <summary>
	/// Receives AI events while TestConsistency is registered; null events return at once.
	/// </summary>
	public void OnAIEvent(AIEvent e)
	{
		if (e == null)
			return;
		
		switch (e.EventType)
		{
			case AIEvent.AIEventTypes.SPAWN:

				break;
			case AIEvent.AIEventTypes.DEATH:

				break;
			
		}
	}

	/// <summary>
	/// When either bound is above zero, snapshots are taken only while tickCount lies in the
	/// inclusive window, and the AI logger is switched on for _logAgentID; for example, with bounds
	/// 100 and 200, tickCount 150 passes and 250 does not. With no bounds, every tick is
	/// snapshotted.
	/// </summary>
	bool IAISystemProfiler.ShouldTakeSnapshot(int totalTicks)
	{
		if (_tickMin > 0 || _tickMax > 0)
		{
			if (tickCount >= _tickMin && tickCount <= _tickMax)
			{
				_aiSys.AILoggerEnabled = true;
				_aiSys.AILoggerAgentID = _logAgentID;
				return true;
			}else
				return false;
		}
		return true;
	}
}
