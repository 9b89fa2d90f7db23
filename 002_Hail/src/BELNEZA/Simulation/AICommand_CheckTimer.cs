/*
 * Tests whether the agent's tick counter has reached a threshold given in milliseconds, setting
 * Result to 1 if so and 0 otherwise.
 */
using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("CHECK_TIMER", AICommandCategory.STAT)]
    public class AICommand_CheckTimer : AICommandBase
    {
        private int _i;

        public AICommand_CheckTimer(int i, int msPerTick)
        {
            // Integer division turns milliseconds into ticks and drops any fraction: 1000 ms at 33
            // ms per tick gives 30.
            _i = i / msPerTick;
            Name = "CHECK_TIMER - " + _i;
        }
        public override AIRegisters Execute(AIRegisters reg)
        {
            reg.Result = reg.Timer >= _i? 1 : 0;
            return reg;
        }
    }
}
