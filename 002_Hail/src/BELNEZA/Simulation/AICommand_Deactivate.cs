/*
 * Switches the agent off: it sends DEACTIVATE while the registers still hold their old state, then
 * clears the active, ready and interactable flags, drops the target and zeroes pending movement.
 */
using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("DEACTIVATE")]
    public class AICommand_Deactivate : AICommandBase
    {
        public AICommand_Deactivate()
        {
            Name = "DEACTIVATE";
        }
        public override AIRegisters Execute(AIRegisters reg)
        {
            reg.SendEvent(AIEvent.AIEventTypes.DEACTIVATE);
            reg.Active = false;
            reg.Ready = false;
            reg.Interactable = false;
            reg.TargetID = "";
            reg.MoveX = 0;
            reg.MoveY = 0;
            return reg;
        }
    }
}
