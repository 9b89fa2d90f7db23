using System;

using Newtonsoft.Json;

using BELNEZA.Keystone;

using UnityEngine;
using Random = UnityEngine.Random;

namespace BELNEZA.Simulation {
    /// <summary>
    /// Command that checks the subroutine flag - used on the start of event programs (AttackMove, Spawn, Death, etc...)
    /// </summary>
    [AICommands("CHECK_SUB")]
    public class AICommand_CheckSubroutine : AICommandBase {
        

        public AICommand_CheckSubroutine() : base() {
            Name = "CHECK_SUB";
        }

        public override AIRegisters Execute(AIRegisters reg) {
            // Result is 1 only when the agent is not in a subroutine.
            reg.Result = (reg.Subroutine == 0) ? 1 : 0;

            return reg;
        }

    }
}
