/*
 * Sets the agent's Hidden flag; this command never clears it, and Execute leaves Result and the
 * other registers alone.
 */
using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("HIDE_AGENT")]
    public class AICommand_HideAgent : AICommandBase
    {
        public AICommand_HideAgent()
        {
            Name = "HIDE_AGENT";
        }
        public override AIRegisters Execute(AIRegisters reg)
        {
            reg.Hidden = true;
            return reg;
        }
    }
}
