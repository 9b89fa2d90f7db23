using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("GET_STEALTH")]
    public class AICommand_GetStealthState : AICommandBase
    {
        public AICommand_GetStealthState()
        {
            Name = "GET_STEALTH";
        }
        public override AIRegisters Execute(AIRegisters reg)
        {
            reg.Result = reg.Stealth;
            return reg;
        }
    }
}
