/*
 * Puts into Result the grid distance from the agent's position to its static target coordinate,
 * passing 0 for both z values and false as the final flag.
 */
using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("GET_DIST_STATIC")]
    public class AICommand_GetDistanceToStatic : AICommandBase
    {
        public AICommand_GetDistanceToStatic()
        {
            Name = "GET_DIST_STATIC";
        }
        public override AIRegisters Execute(AIRegisters reg)
        {
            reg.Result = AIMath.GridDistance(reg.PosX, reg.PosY, 0, reg.StaticTargetX, reg.StaticTargetY, 0, false);
            return reg;
        }
    }
}
