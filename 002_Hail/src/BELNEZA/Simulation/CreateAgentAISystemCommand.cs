/*
 * Queues the creation of one or more agents for a team, and on Execute hands the agent list, team,
 * action ID and Parent registers to AISystem.CreateAgent. Slot and team come from the first agent,
 * so every constructor that sets them needs a non-empty list.
 */
using System.Collections.Generic;

namespace BELNEZA.Simulation
{
	public class CreateAgentAISystemCommand : BaseAISystemCommand
	{
	    public List<AIAgent> _agents = new List<AIAgent>();
	    public string ActionID = string.Empty;
	    public int team;

        public AIRegisters Parent;

		public CreateAgentAISystemCommand()
		{
		}

	    /// <summary>
	    /// Both short constructors chain to the list constructor with no events, so ActionID keeps
	    /// its empty default.
	    /// </summary>
	    public CreateAgentAISystemCommand(AIAgent agent, int tick, AISystem aiSystem) : this(new List<AIAgent> {agent}, tick, aiSystem, null, null)
	    {
	    }

        public CreateAgentAISystemCommand(List<AIAgent> agents, int tick, AISystem aiSystem) : this(agents, tick, aiSystem, null, null)
        {
            
        }

        public CreateAgentAISystemCommand(AIAgent agent, int tick, AISystem aiSystem, string actionID, List<AIEvent> onEnqueueEvents, List<AIEvent> onExecuteEvents) : base(tick, agent.Registers.Slot, aiSystem, onEnqueueEvents, onExecuteEvents)
	    {
	        ActionID = actionID;
	        team = AISystem.SlotToTeam(agent.Registers.Slot);
	        _agents.Add(agent);
	    }

	    public CreateAgentAISystemCommand(List<AIAgent> agents, int tick, AISystem aiSystem, List<AIEvent> onEnqueueEvents, List<AIEvent> onExecuteEvents) : base(tick, agents[0].Registers.Slot, aiSystem, onEnqueueEvents, onExecuteEvents)
	    {
	        team = AISystem.SlotToTeam(agents[0].Registers.Slot);
	        // AddRange copies the agents into this command's own list, so later changes to the
	        // caller's list do not reach it.
	        _agents.AddRange(agents);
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
            _aiSystem.CreateAgent(_agents, team, ActionID, Parent);
		}
	}
}
