/*
 * Sends the DESTROY event, then marks the agent for destruction and records the AI system's
 * current total tick count as the tick when that happened.
 */
using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("DESTROY")]
    public class AICommand_Destroy : AICommandBase
    {
        public AICommand_Destroy()
        {
            Name = "DESTROY";
        }
        public override AIRegisters Execute(AIRegisters reg)
        {
            reg.SendEvent(AIEvent.AIEventTypes.DESTROY);
            reg.Destroy = true;
            reg.DestroyTick = AISystem.Instance.TotalTicks;
            return reg;
        }
    }
}
