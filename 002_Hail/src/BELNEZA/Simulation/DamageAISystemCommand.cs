/*
 * Wraps a damage order as a command whose slot comes from the order's source and whose tick is
 * supplied by the caller. Executing it registers the order with the AI system, and both event
 * lists default to null.
 */
using System.Collections.Generic;

namespace BELNEZA.Simulation
{
	public class DamageAISystemCommand : BaseAISystemCommand
	{
		public AIDamageOrder _damageOrder;

		public DamageAISystemCommand(AIDamageOrder damageOrder, int tick, AISystem aiSystem, List<AIEvent> onEnqueueEvents = null, List<AIEvent> onExecuteEvents = null) : base(tick, damageOrder.Source.Slot, aiSystem, onEnqueueEvents, onExecuteEvents)
		{
			_damageOrder = damageOrder;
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
			_aiSystem.RegisterDamageOrder(_damageOrder);
		}
	}
}
