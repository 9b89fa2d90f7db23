/*
 * Spawns a parent's configured units after a delay: the tick is TotalTicks plus DeployDelay.
 * Execute passes the agent data, layout and timing to AIAgentFactory.CreateAgentsAndCommand along
 * with the parent. The origin is read from the parent when Execute runs, not when the command is
 * constructed.
 */
using System.Collections.Generic;

namespace BELNEZA.Simulation
{
	public class SpawnUnitsAISystemCommand : BaseAISystemCommand
	{
	    public string ActionID;
	    public AIConfig_Spawn Config;
        public AIConfig_Agent AgentConfig;
        List<IntVector2> Layout = new List<IntVector2>();

        public SpawnUnitsAISystemCommand(AIConfig_Spawn config, AISystem aiSystem, string actionID) : base(aiSystem.TotalTicks + config.DeployDelay, config.Parent.Slot, aiSystem, null, null)
		{
		    Config = config;
		    ActionID = actionID;
            // Copies the spawn layout, so later changes to the config's list do not affect this
            // command.
            Layout.AddRange(Config.SpawnLayout);
        }

        public override bool CanBeUserGenerated
        {
            get
            {
                return false;
            }
        }

        public override void Execute()
		{
            var data = new AIAgentFactory.Config()
            {
                Tick = AISystem.Instance.TotalTicks,
                Slot = Config.Parent.Slot,
                AgentDatas = Config.AgentDatas,
                Origin = Config.Parent.GetPosition(),
                Layouts = Layout,
                ShowTimer = false,
                Spawned = true,
                SpawnInterval = Config.SpawnInterval,
                ActDelay = ((FInt)Config.ActDelay / (FInt)33).IntValue,
                LinkAgents = Config.LinkAgents,
            };

            // AgentConfig replaces the factory's value only when something has assigned it.
            if (AgentConfig != null)
            {
                data.AgentConfig = AgentConfig;
            }

			AIAgentFactory.CreateAgentsAndCommand(data, AISystem.Instance,ActionID,Config.Parent);
		}
	}
}
