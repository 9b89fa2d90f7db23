/*
 * Rescales the static target's offset from the linked parent agent so that its grid length equals
 * the maximum distance given at construction. The result is then placed relative to the agent's
 * spawn point rather than the parent's position.
 */
using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("MAX_STATIC_DIST")]
    public class AICommand_MaxDistancetStaticPosition : AICommandBase
    {
        private int _maxDist;

        public AICommand_MaxDistancetStaticPosition(int param)
        {
            Name = "MAX_STATIC_DIST";
            _maxDist = param;
        }
        public override AIRegisters Execute(AIRegisters reg)
        {
            var parent = AISystem.Instance.GetAgentRegFromID(reg.LinkedParentAgentID);
            int x = reg.StaticTargetX - parent.PosX;
            int y = reg.StaticTargetY - parent.PosY;

            FInt distCurrent = FInt.Create(AIMath.GridDistance(x, y, 0, 0, false));
            FInt distMax = FInt.Create(AIMath.RangeToGrid(_maxDist));
            // An offset of grid length 200 with a maximum of 100 gives a ratio of 0.5, halving
            // both axes; a shorter offset is stretched instead.
            FInt ratio = distMax / distCurrent;

            FInt distX = ratio * FInt.Create((double)x);
            FInt distY = ratio * FInt.Create((double)y);

            reg.StaticTargetX = (int)(distX.IntValue + reg.Data.SpawnX);
            reg.StaticTargetY = (int)(distY.IntValue + reg.Data.SpawnY);
            return reg;
        }
    }
}
