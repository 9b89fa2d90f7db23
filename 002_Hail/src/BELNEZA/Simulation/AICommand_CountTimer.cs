/*
 * Advances the agent's tick counter by one each time it runs; CHECK_TIMER reads the counter and
 * CLEAR_TIMER sets it back to zero.
 */
using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("COUNT_TIMER")]
    public class AICommand_CountTimer : AICommandBase
    {
        private int _lastUpdate; 

        public AICommand_CountTimer()
        {
            Name = "COUNT_TIMER";
        }
        public override AIRegisters Execute(AIRegisters reg)
        {
            reg.Timer++;
            return reg;
        }
    }
}
