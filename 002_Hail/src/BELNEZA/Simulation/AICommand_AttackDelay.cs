using System;

using Newtonsoft.Json;

using BELNEZA.Keystone;

using UnityEngine;
using Random = UnityEngine.Random;

namespace BELNEZA.Simulation {
    /// <summary>
    /// A Command that waits at the start of an attack - the delay in Ticks is passed through the data model via AgentData.GetAttackStartWaitTicks
    /// </summary>
    [AICommands("ATK_DELAY")]
    public class AICommand_AttackDelay : AICommandBase {

        /// <summary>
        /// The stealth hit is sent this many ticks before the wind-up ends.
        /// </summary>
        public const int STEALTH_FRAME_OFFSET = 3;

        public AICommand_AttackDelay() : base() {
            Name = "ATK_DELAY";
        }

        public override AIRegisters Execute(AIRegisters reg) {
            AIAgent targ = AISystem.Instance.Agents.ContainsKey(reg.TargetID) ? AISystem.Instance.Agents[reg.TargetID] : null;

            // Charge attacks, or a missing target, skip the wind-up entirely and reset the
            // counter.
            if(targ == null || reg.Charge == 1) {
                reg.AttackStartDelay = 0;
                reg.Result = 1;
                return reg;
            }

            int attackDelay = reg.Data.GetAttackStartWaitTicks();
            // The counter is incremented before the compare, so the wind-up runs attackDelay ticks
            // and ends on the next execution.
            reg.AttackStartDelay++;

            bool cancel = !targ.Registers.Active || targ.Registers.Health <= 0 || reg.AttackStartDelay > attackDelay;

            // This is checked before the cancel test, so the stealth hit still fires on the tick
            // it matches.
            if(reg.Stealth == 1 && reg.AttackStartDelay + STEALTH_FRAME_OFFSET == attackDelay) {
                //do stealth hit at exactly this time
                reg.SendEvent(AIEvent.AIEventTypes.STEALTH_HIT);
            }

            if(cancel) {
                reg.AttackStartDelay = 0;
                reg.Result = 1;
                return reg;
            }

            // Result 0 plus PC-- reruns this command after the interrupt, until cancel is reached.
            reg.Result = 0;
            reg.AddInterrupt();
            reg.PC--; //we actually want to keep jumping back to this instruction until we're done
            return reg;
        }

    }
}
