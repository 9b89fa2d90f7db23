/*
 * Copies the Charge register into Result for later tests; GETMOVE and GETMOVE_ST switch to the
 * charge move speed when it is 1.
 */
using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("GET_CHARGE")]
    public class AICommand_GetChargeState : AICommandBase
    {
        public AICommand_GetChargeState()
        {
            Name = "GET_CHARGE";
        }
        public override AIRegisters Execute(AIRegisters reg)
        {
            reg.Result = reg.Charge;
            return reg;
        }
    }
}
