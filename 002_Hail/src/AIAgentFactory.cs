/*
 * Builds AIAgent instances from AgentData entries and layout positions, and can also queue each
 * one's creation with the AI system. Both batch methods pair the i-th data entry with the i-th
 * layout and fall back to the first layout when there are fewer layouts than entries.
 * CreateAgentsAndCommand also clamps each position and writes the final spawn position and slot
 * back into the AgentData. It staggers spawn ticks and act delays by index, and attaches the
 * prespawn events to the first command and the deploy-success event to the last. The Config passed
 * in is modified: its DeployTime is overwritten.
 */
using UnityEngine;
using System.Collections.Generic;
using BELNEZA.Simulation;
using BELNEZA.Keystone;

public class AIAgentFactory
{
    /// <summary>
    /// All inputs for CreateAgentsAndCommand. Tick is the spawn tick of the first agent, and
    /// SpawnInterval and ActInterval add per-index offsets to it.
    /// </summary>
    public class Config
    {
        public int Tick;
        public int Slot;
        public List<AgentData> AgentDatas;
        public IntVector2 Origin;
        public List<IntVector2> Layouts;
        public bool ShowTimer;
        public bool Spawned;
        public int SpawnInterval;
        public int ActInterval;
        /// <summary>
        /// Overwritten by CreateAgentsAndCommand with the first AgentData's DeployTime, so any
        /// value set by the caller is lost.
        /// </summary>
        public int DeployTime;
        public int ActDelay;
        public bool LinkAgents;
        public AIConfig_Agent AgentConfig;
    }

    /// <summary>
    /// Public entry point that always uses objective 0.
    /// </summary>
    public static AIAgent CreateAgent(int x, int y, int slot, AgentData data, bool spawned = false)
    {
        return CreateAgent(x, y, slot, data, 0, spawned);
    }

    static AIAgent CreateAgent(int x, int y, int slot, AgentData data, int objective, bool spawned = false)
    {
        // The object initializer runs after the constructor, so Objective is set only after the
        // constructor has already applied the data and loaded the starting program.
        AIAgent b = new AIAgent(x, y, slot, data, spawned) { Registers = { Objective = objective }};
        return b;
    }

    /// <summary>
    /// A non-empty datas list needs at least one layout, because layouts[0] is read on every
    /// iteration. Example: with 3 datas and 2 layouts, the agents sit at layouts[0], layouts[1] and
    /// then layouts[0] again.
    /// </summary>
    public static List<AIAgent> CreateAgents(int slot, List<AgentData> datas, List<IntVector2> layouts, int objectiveIndex, bool spawned = false)
    {
        List<AIAgent> rv = new List<AIAgent>();
        AIRegisters first = null;

        for (int i = 0; i < datas.Count; i++)
        {
            // Default to the first layout; it is replaced only when a layout exists at this index.
            IntVector2 layoutPos = layouts[0];

            if (i < layouts.Count)
            {
                layoutPos = layouts[i];
            }

            AIAgent horde = CreateAgent(layoutPos.X, layoutPos.Y, slot, datas[i], objectiveIndex, spawned);
            horde.HordeIndex = i;
            rv.Add(horde);
            first = horde.Registers;
        }

        return rv;
    }

    /// <summary>
    /// Creates one agent per AgentData and adds one CreateAgentAISystemCommand per agent to
    /// aiSystem, rather than returning the agents. The parent is attached only when
    /// config.LinkAgents is set.
    /// </summary>
    public static void CreateAgentsAndCommand(Config config, AISystem aiSystem, string actionID = "", AIRegisters parent = null)
    {
        List<AIAgent> datas = new List<AIAgent>();
        for (int i = 0; i < config.AgentDatas.Count; i++)
        {
            IntVector2 layoutPos = config.Layouts[0];

            if (i < config.Layouts.Count)
            {
                layoutPos = config.Layouts[i];
            }

            // Every iteration reads index 0, so the whole batch ends up with the first agent's
            // deploy time.
            config.DeployTime = (int)config.AgentDatas[0].DeployTime;

            // Agent types 2 and 4 skip bridge clamping. All types are still clamped into world
            // bounds on the next step.
            if (config.AgentDatas[i].AgentType != 2 && config.AgentDatas[i].AgentType != 4)
            {
                AIWorld.ClampToBridges(ref layoutPos.X, ref layoutPos.Y, config.Origin.Y);
            }
            AIWorld.ClampInBounds(ref layoutPos.X, ref layoutPos.Y);

            // Written back into the data so the AgentData carries the clamped spawn point and slot
            // that the agent was actually built with.
            config.AgentDatas[i].SpawnX = (SafeInt)layoutPos.X;
            config.AgentDatas[i].SpawnY = (SafeInt)layoutPos.Y;
            config.AgentDatas[i].Slot = (SafeInt)config.Slot;
            AIAgent horde = AIAgentFactory.CreateAgent(layoutPos.X, layoutPos.Y, config.Slot, config.AgentDatas[i], 0, config.Spawned);
            horde.HordeIndex = i;
            // Tags the agent with card and tick. For example, CardID "X" at Tick 120 gives
            // "X_120".
            horde.UseCardID = string.Format("{0}_{1}", config.AgentDatas[i].CardID, config.Tick) ;
            
            datas.Add(horde);
        }

        List<AIEvent> preSpawns = new List<AIEvent>();
        List<AIEvent> spawns = new List<AIEvent>();
        if (datas.Count > 0)
        {
            // A single DEPLOY_SUCCESSFUL event, built around the first agent and the config, which
            // is passed below to the last command only.
            spawns.Add(new AIEvent(datas[0], AIEvent.AIEventTypes.DEPLOY_SUCCESSFUL, config));
        }
        for (int i = 0; i < datas.Count; i++)
        {
            // When the batch is not already spawned, the list is cleared and refilled each
            // iteration with a PRESPAWN event for the current data. The list object itself goes
            // only to the first command.
            if (!config.Spawned)
            {
                preSpawns.Clear();
                preSpawns.Add(new AIEvent(null, AIEvent.AIEventTypes.PRESPAWN, config.AgentDatas[i]));
            }

            // Act delays grow by index. For example, ActInterval 10 and ActDelay 5 give 5, 15 and
            // 25 for three agents.
            datas[i].AddActDelay(i * config.ActInterval + config.ActDelay);
            if (config.AgentConfig != null)
            {
                // Scales the data's health by HealthPercent and sets both the registered and the
                // current health, so the agent starts at full scaled health.
                datas[i].Registers.RegisteredHealth = AIMath.IntPercent((int)datas[i].Registers.Data.Health, config.AgentConfig.HealthPercent);
                datas[i].Registers.Health = AIMath.IntPercent((int)datas[i].Registers.Data.Health, config.AgentConfig.HealthPercent);
            }
            
            // Spawn ticks are spaced by SpawnInterval. For example, Tick 100 and interval 3 give
            // 100, 103 and 106. Every command except the first and the last gets fresh empty event
            // lists.
            CreateAgentAISystemCommand cmd = new CreateAgentAISystemCommand(datas[i], config.Tick + i * config.SpawnInterval, aiSystem, actionID, (i == 0) ? preSpawns : new List<AIEvent>(), (i == datas.Count - 1) ? spawns : new List<AIEvent>()) 
            { Parent = (config.LinkAgents && parent != null) ? parent : null};
            aiSystem.AddAISystemCommand(cmd);
        }
    }
}
