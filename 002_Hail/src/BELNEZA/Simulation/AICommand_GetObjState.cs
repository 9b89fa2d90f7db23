/*
 * Writes to Result the objective of the AI player in the opposite slot, 1 minus this agent's slot,
 * so an agent in slot 0 reads slot 1.
 */
using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("GETOBJSTATE")]
    public class AICommand_GetObjState : AICommandBase
    {
        public AICommand_GetObjState()
        {
            Name = "GETOBJSTATE";
        }
        public override AIRegisters Execute(AIRegisters reg)
        {
            reg.Result = (int)AISystem.Instance.CurrentState.GetAIPlayerForSlot(1 - reg.Slot).objective;
            return reg;
        }
    }
}
