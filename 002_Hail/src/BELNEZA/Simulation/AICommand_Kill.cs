/*
 * Kills the agent: it first adds the DEATH interrupt, then applies the kill through ApplyKill with
 * true.
 */
using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("KILL")]
    public class AICommand_Kill : AICommandBase
    {
        public AICommand_Kill()
        {
            Name = "KILL";
        }
        public override AIRegisters Execute(AIRegisters reg)
        {
            reg.AddInterrupt((int)AIInterrupts.DEATH);
            reg.ApplyKill(true);
            return reg;
        }
    }
}
