/*
 * Execute changes no register and returns the registers as given, so running a LABL command does
 * nothing to the agent.
 */
using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("LABL")]
    public class AICommand_Label : AICommandBase
    {
        public AICommand_Label()
        {
            Name = "LABL";
        }
        public override AIRegisters Execute(AIRegisters reg)
        {
            return reg;
        }
    }
}
