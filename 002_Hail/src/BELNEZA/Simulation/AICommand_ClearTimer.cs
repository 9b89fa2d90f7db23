/*
 * Resets the agent's tick counter to zero, restarting the count that COUNT_TIMER advances and
 * CHECK_TIMER compares against its threshold.
 */
using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("CLEAR_TIMER")]
    public class AICommand_ClearTimer : AICommandBase
    {
        public AICommand_ClearTimer()
        {
            Name = "CLEAR_TIMER";
        }
        public override AIRegisters Execute(AIRegisters reg)
        {
            reg.Timer = 0;
            return reg;
        }
    }
}
