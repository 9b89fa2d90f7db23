/*
 * Builds a knockback description from an agent's registers for its current program state, or
 * returns null when there is no knockback to apply. Decay is the state's decay scaled through
 * AIMath.IntPercent with a factor of 10, and 10 is used when the result is not positive. The push
 * originates at the agent's position, or at a fixed point for units that spawn from the base.
 */
namespace BELNEZA.Simulation
{
    using System;
    using Newtonsoft.Json;
    using BELNEZA.Keystone;

    // For meh data passing
    [Serializable]
    public class AIConfig_Knockback
    {
        public int Team;
        public int Decay;
        public int Force;
        public int PosX;
        public int PosY;
        public bool DistanceYOnly;
        public bool Diagonal;

        public AIConfig_Knockback()
        {
        }

        /// <summary>
        /// Percent used to scale decay, and the fallback decay when the scaled value is not
        /// positive.
        /// </summary>
        private static int _decay = 10;

        public static AIConfig_Knockback CreateConfig(AIRegisters reg)
        {
            // Returns null only when all three forces are zero; a state can pass here with force 0
            // if another state's force is set.
            if (reg == null || (reg.Data.SpawnKnockbackForce == 0 && reg.Data.DeathKnockbackForce == 0 && reg.Data.KnockbackForce == 0))
            {
                return null;
            }
            
            AIConfig_Knockback knockback = new AIConfig_Knockback();
            switch ((AIAgent.ProgramStates) reg.ProgramIndex)
            {
                case AIAgent.ProgramStates.SPAWN:
                    if (reg.Data.SpawnKnockbackDecay == 0)
                    {
                        return null;
                    }
                    knockback.Decay = AIMath.IntPercent((int) reg.Data.SpawnKnockbackDecay, _decay);
                    knockback.Force = (int) reg.Data.SpawnKnockbackForce;
                    break;
                case AIAgent.ProgramStates.DEATH:
                    if (reg.Data.DeathKnockbackDecay == 0)
                    {
                        return null;
                    }
                    knockback.Decay = AIMath.IntPercent((int) reg.Data.DeathKnockbackDecay, _decay);
                    knockback.Force = (int) reg.Data.DeathKnockbackForce;
                    break;
                case AIAgent.ProgramStates.ACT:
                    if (reg.Data.KnockbackDecay == 0)
                    {
                        return null;
                    }
                    knockback.Decay = AIMath.IntPercent((int) reg.Data.KnockbackDecay, _decay);
                    knockback.Force = (int) reg.Data.KnockbackForce;
                    break;
            }

            // Also covers states other than spawn, death and act, which leave Decay and Force at
            // 0.
            if (knockback.Decay <= 0)
            {
                knockback.Decay = _decay;
            }

            // Units spawned from the base push from a fixed point instead of their own position.
            if (reg.Data.SpawnFromBase == 1)
            {
                knockback.PosX = 9000;
                knockback.PosY = 3000;
            }
            else
            {
                knockback.PosX = reg.PosX;
                knockback.PosY = reg.PosY;
            }
            knockback.Team = AISystem.SlotToTeam(reg.Slot);
            knockback.DistanceYOnly = reg.Data.DistanceYOnly == 1;
            knockback.Diagonal = reg.Data.DiagonalKnockback == 1;
            return knockback;
        }
    }
}
