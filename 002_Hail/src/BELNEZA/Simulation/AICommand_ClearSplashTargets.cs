/*
 * Empties the set of agent IDs already hit by DMG_MOVE, which that command skips, so each of those
 * agents can be damaged again on a later overlap.
 */
using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("CLEAR_SPLASH_TARG")]
    public class AICommand_ClearSplashTargets : AICommandBase
    {
        public AICommand_ClearSplashTargets()
        {
            Name = "CLEAR_SPLASH_TARG";
        }
        public override AIRegisters Execute(AIRegisters reg)
        {
            reg.DamageOverlapIDs.Clear();
            return reg;
        }
    }
}
