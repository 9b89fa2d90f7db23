using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("IN_WORLD")]
    public class AICommand_InWorld : AICommandBase
    {
        public AICommand_InWorld()
        {
            Name = "IN_WORLD";
        }
        public override AIRegisters Execute(AIRegisters reg)
        {
            // True when the position lies inside 0..18000 in X and 0..32000 in Y. Values on those
            // bounds count as inside.
            reg.Result = ((reg.PosX < 0 || reg.PosY < 0) ||
                                 (reg.PosX > 18000 || reg.PosY > 32000)) ?
                                 (int)AIResult.AIRESULT_FALSE : (int)AIResult.AIRESULT_TRUE;
            return reg;
        }
    }
}
