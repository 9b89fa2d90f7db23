using System;

using Newtonsoft.Json;

using BELNEZA.Keystone;

using UnityEngine;
using Random = UnityEngine.Random;

namespace BELNEZA.Simulation {
    /// <summary>
    /// A Command that waits at the end of an attack - the delay in Ticks is passed through the data model via AgentData.GetAttackEndWaitTicks
    /// </summary>
    [AICommands("ATK_END")]
    public class AICommand_AttackEnd : AICommandBase {

        public AICommand_AttackEnd() : base() {
            Name = "ATK_END";
        }

        public override AIRegisters Execute(AIRegisters reg) {
            // Stealth is reset on every execution of the recovery, not only the first.
            if(reg.Stealth == 1) {
                reg.ResetStealth();
            }
            // A charge attack ends at once and sends both events, with no recovery wait.
            if(reg.Charge == 1) {
                reg.SendEvent(AIEvent.AIEventTypes.CHARGE_END);
                reg.SendEvent(AIEvent.AIEventTypes.ATTACK_COMPLETE);
                reg.AttackEndDelay = 0;
                reg.Result = 1;
                reg.Charge = 0;
                return reg;
            }

            // The switch is cleared at the start of each recovery, so ATTACK_COMPLETE is sent at
            // most once per recovery.
            if(reg.AttackEndDelay == 0) {
                reg.AttackEndEventSwitch = false;
            }

            //if the target is gone or dead, process ATTACK_COMPLETE once during attack_end
            AIAgent target = AISystem.Instance.GetAgentFromID(reg.TargetID);

            int attackEndDelay = reg.Data.GetAttackEndWaitTicks();

            if((target == null) || (target.Registers.RegisteredHealth <= 0)) {
                if(!reg.AttackEndEventSwitch) {
                    reg.SendEvent(AIEvent.AIEventTypes.ATTACK_COMPLETE);
                    reg.AttackEndEventSwitch = true;
                }
            }

            reg.AttackEndDelay++;

            // The command repeats until the counter passes attackEndDelay, and ATTACK_END is sent
            // on the execution after that.
            if(reg.AttackEndDelay <= attackEndDelay) {
                reg.Result = 0;
                reg.AddInterrupt();
                reg.PC--; //we actually want to keep jumping back to this instruction until we're done
                return reg;
            }

            reg.SendEvent(AIEvent.AIEventTypes.ATTACK_END);
            reg.AttackEndDelay = 0;
            reg.Result = 1;
            return reg;
        }

    }
}
