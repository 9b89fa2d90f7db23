/*
 * Drops the agent's current target by calling the registers' ClearTarget, then hands the same
 * registers back to the caller.
 */
using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("CLEAR_TARG")]
    public class AICommand_ClearTarget : AICommandBase
    {
        public AICommand_ClearTarget()
        {
            Name = "CLEAR_TARG";
        }
        public override AIRegisters Execute(AIRegisters reg)
        {
            reg.ClearTarget();
            return reg;
        }
    }
}
