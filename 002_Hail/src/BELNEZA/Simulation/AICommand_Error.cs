/*
 * Execute changes no register and returns the registers as given, so running an ERR command leaves
 * the agent as it was.
 */
using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("ERR")]
    public class AICommand_Error : AICommandBase
    {
        public AICommand_Error()
        {
            Name = "ERR";
        }
        public override AIRegisters Execute(AIRegisters reg)
        {
            return reg;
        }
    }
}
