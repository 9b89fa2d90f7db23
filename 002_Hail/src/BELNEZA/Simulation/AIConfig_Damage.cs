/*
 * Builds the damage, splash and status values one hit carries, from the source agent's data and
 * the target's position and state. The constructor picks the value set by program state: spawn and
 * death read their on-spawn and on-death fields, while act gates each status on the source's
 * combo, chooses damage by stealth, charge or crown-tower rules, and scales by a damage curve. A
 * target with a stone count then has its damage scaled by a bonus. The splash point starts at the
 * target and SetSplashPosition can move it.
 */
namespace BELNEZA.Simulation
{
    using System;
    using Newtonsoft.Json;
    using BELNEZA.Keystone;

    // For meh data passing
    [Serializable]
    public class AIConfig_Damage
    {
        public int Damage;
        /// <summary>
        /// Damage dealt to towers; each state falls back to Damage when no separate tower value is
        /// set.
        /// </summary>
        public int TowerDamage;
        /// <summary>
        /// Stays 0 unless SplashSchedule is 0 or equals the current program state.
        /// </summary>
        public int SizeDiameter;
        
        public int SplashX;
        public int SplashY;
        
        public int FreezeDuration;
        public int StunDuration;
        public int SlowDuration;
        public int BoostDuration;
        /// <summary>
        /// KnockbackDuration and TailwindDuration are not set by the constructor and stay 0 unless
        /// a caller assigns them.
        /// </summary>
        public int KnockbackDuration;
        public int ImmuneDuration;
        public int StoneDuration;
        public int TailwindDuration;
        public int WebDuration;
        public bool DeathDamage;

        public AIConfig_Damage()
        {
        }

        public AIConfig_Damage(AIRegisters source, AIRegisters target, int programIndex)
        {
            this.SplashX = target.PosX;
            this.SplashY = target.PosY;

            switch ((AIAgent.ProgramStates) programIndex)
            {
                case AIAgent.ProgramStates.SPAWN:
                    this.Damage = (int)source.Data.SpawnDamage;
                    // Example: SpawnDamage 50 with SpawnTurretDamage 0 gives TowerDamage 50; with
                    // SpawnTurretDamage 20 it gives 20.
                    this.TowerDamage = (int)source.Data.SpawnTurretDamage > 0 ? (int)source.Data.SpawnTurretDamage : this.Damage;
                    // A schedule of 0 applies the diameter in every state; any other value applies
                    // it only in the state with that number.
                    if(source.Data.SplashSchedule == 0 || source.Data.SplashSchedule == (int) programIndex)
                    {
                        this.SizeDiameter = (int)source.Data.SpawnDamageDiameter;
                    }
                    this.FreezeDuration = (int)source.Data.FreezeDurationOnSpawn;
                    this.SlowDuration = (int)source.Data.SlowDurationOnSpawn;
                    this.StunDuration = (int)source.Data.StunDurationOnSpawn;
                    this.BoostDuration = (int)source.Data.BoostDurationOnSpawn;

                    this.ImmuneDuration = (int)source.Data.ImmuneDurationOnSpawn;
                    this.StoneDuration = (int)source.Data.StoneDurationOnSpawn;
                    break;

                case AIAgent.ProgramStates.ACT:
                    if(source.Data.SplashSchedule == 0 || source.Data.SplashSchedule == (int) programIndex)
                    {
                        this.SizeDiameter = (int)source.Data.SplashDiameter;
                    }

                    this.Damage = (int)source.Data.Damage;
                    // Each status applies only once the combo reaches its own threshold; with
                    // Combo 2 and FreezeDurationCombo 3 no freeze is set, with Combo 3 it is.
                    if ((int)source.Combo >= (int)source.Data.FreezeDurationCombo)
                    {
                        this.FreezeDuration = (int)source.Data.FreezeDuration;
                    }

                    if ((int)source.Combo >= (int)source.Data.SlowDurationCombo)
                    {
                        this.SlowDuration = (int)source.Data.SlowDuration;
                    }

                    if ((int)source.Combo >= (int)source.Data.StunDurationCombo)
                    {
                        this.StunDuration = (int)source.Data.StunDuration;
                    }

                    if ((int)source.Combo >= (int)source.Data.BoostDurationCombo)
                    {
                        this.BoostDuration = (int)source.Data.BoostDuration;
                    }

                    if ((int)source.Combo >= (int)source.Data.ImmuneDurationCombo)
                    {
                        this.ImmuneDuration = (int)source.Data.ImmuneDuration;
                    }

                    if ((int)source.Combo >= (int)source.Data.StoneDurationCombo)
                    {
                        this.StoneDuration = (int)source.Data.StoneDuration;
                    }

                    if ((int)source.Combo >= (int)source.Data.WebDurationCombo)
                    {
                        this.WebDuration = (int)source.Data.WebDuration;
                    }

                    // Stealth takes priority over charge and crown-tower values. Example: Damage
                    // 100 and StealthDamage 250 give Damage 250 and TowerDamage 100.
                    if (source.Stealth > 0)
                    {
                        this.TowerDamage = (int)source.Data.Damage;
                        this.Damage = (int)source.Data.StealthDamage;
                    }
                    else if (source.Charge > 0)
                    {
                        // A zero charge value keeps the normal Damage, and a zero tower value
                        // leaves TowerDamage 0 for the fallback below.
                        if ((int)source.Data.ChargeDamage > 0)
                        {
                            this.Damage = (int)source.Data.ChargeDamage;
                        }

                        if ((int)source.Data.ChargeCrownTowerDamage > 0)
                        {
                            this.TowerDamage = (int)source.Data.ChargeCrownTowerDamage;
                        }
                    }
                    else if ((int)source.Data.CrownTowerDamage > 0)
                    {
                        this.TowerDamage = (int)source.Data.CrownTowerDamage;
                    }

                    // Runs after every act branch, so a zero tower value from stealth, charge or
                    // unset data becomes the unit damage.
                    if (this.TowerDamage == 0)
                    {
                        this.TowerDamage = this.Damage;
                    }

                    // The curve percent is read at the current combo and scales both values; a
                    // negative value becomes 0 instead of being scaled.
                    if (source.Data.DamageCurveString != null && source.Data.DamageCurveString.Count > 0)
                    {
                        int percent = AgentUtility.GetDamageAtCurve(source.Data, source.Combo);
                        this.Damage = this.Damage < 0 ? 0 : AIMath.IntPercent(this.Damage, percent);
                        this.TowerDamage = this.TowerDamage < 0 ? 0 : AIMath.IntPercent(this.TowerDamage, percent);
                    }
                    break;

                case AIAgent.ProgramStates.DEATH:
                    this.DeathDamage = true;
                    this.Damage = (int)source.Data.DeathDamage;
                    this.TowerDamage = (int)source.Data.DeathTurretDamage > 0 ? (int)source.Data.DeathTurretDamage : this.Damage;
                    if(source.Data.SplashSchedule == 0 || source.Data.SplashSchedule == (int) programIndex)
                    {
                        this.SizeDiameter = (int)source.Data.DeathDamageDiameter;
                    }
                    this.FreezeDuration = (int)source.Data.FreezeDurationOnDeath;
                    this.SlowDuration = (int)source.Data.SlowDurationOnDeath;
                    this.StunDuration = (int)source.Data.StunDurationOnDeath;
                    this.BoostDuration = (int)source.Data.BoostDurationOnDeath;

                    this.ImmuneDuration = (int)source.Data.ImmuneDurationOnDeath;
                    this.StoneDuration = (int)source.Data.StoneDurationOnDeath;
                    break;
            }

            // Runs for every state and scales only Damage by AISystem.StoneBonus, leaving
            // TowerDamage as set above.
            if (target.StoneCount > 0)
            {
                this.Damage = AIMath.IntPercent(this.Damage, AISystem.StoneBonus);
            }
        }

        /// <summary>
        /// Replaces the splash centre that the constructor set to the target's position.
        /// </summary>
        public void SetSplashPosition(int x, int y)
        {
            this.SplashX = x;
            this.SplashY = y;
        }
    }
}
