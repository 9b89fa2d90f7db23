/*
 * Carries a kill order as a command, taking its tick and slot from the order itself. The order is
 * read back through GetKillOrder, and Execute adds no effect of its own.
 */
using System.Collections.Generic;

namespace BELNEZA.Simulation
{
    public class KillAISystemCommand : BaseAISystemCommand
	{
	    public AIKillOrder _killOrder;

        public KillAISystemCommand(AIKillOrder killOrder, AISystem aiSystem, List<AIEvent> onEnqueueEvents, List<AIEvent> onExecuteEvents) : base(killOrder.Tick, killOrder.Slot, aiSystem, onEnqueueEvents, onExecuteEvents)
	    {
	        _killOrder = killOrder;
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
		}

        public AIKillOrder GetKillOrder()
        {
            return _killOrder;
        }
	}

}
