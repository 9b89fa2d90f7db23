using System;

using Newtonsoft.Json;

using BELNEZA.Keystone;

using UnityEngine;
using Random = UnityEngine.Random;

namespace BELNEZA.Simulation {
    /// <summary>
    /// A Command that changes the AI's program state - States are based on the ProgramStates enum defined in AIAgent
    /// </summary>
    [AICommands("CHANGEPROG", AICommandCategory.PROGRAM)]
    public class AICommand_ChangeProg : AICommandBase {

        public int _i;

        public AICommand_ChangeProg(int i) : base() {
            _i = i;
            // The int is cast to ProgramStates only to label the command.
            Name = "CHANGEPROG - " + ((AIAgent.ProgramStates)_i).ToString();
        }

        public override AIRegisters Execute(AIRegisters reg) {
            // Result is 0 whether or not the agent is found.
            reg.Result = 0;
            if(!AISystem.Instance.Agents.ContainsKey(reg.AgentID)) {
                return reg;
            }

            AIAgent agent = AISystem.Instance.Agents[reg.AgentID];

            agent.ChangeProgram((AIAgent.ProgramStates)_i);

            // The new program starts at its first instruction, and the interrupt stops the current
            // tick's run.
            reg.PC = 0;
            reg.AddInterrupt();

            return reg;
        }


    }

    /// <summary>
    /// A Command that changes the AI's target's program state - States are based on the ProgramStates enum defined in AIAgent
    /// </summary>
    [AICommands("CHANGETARGPROG", AICommandCategory.PROGRAM)]
    public class AICommand_ChangeTargProg : AICommandBase {

        public int _i;

        public AICommand_ChangeTargProg(int i) : base() {
            _i = i;
            Name = "CHANGEPROG _ " + ((AIAgent.ProgramStates)_i).ToString();
        }

        public override AIRegisters Execute(AIRegisters reg) {
            reg.Result = 0;
            if(!AISystem.Instance.Agents.ContainsKey(reg.TargetID)) {
                return reg;
            }

            AIAgent agent = AISystem.Instance.Agents[reg.TargetID];

            agent.ChangeProgram((AIAgent.ProgramStates)_i);
            // Only the target's registers are reset. The caller's registers and PC carry on
            // unchanged.
            agent.Registers.PC = 0;
            agent.Registers.AddInterrupt();

            return reg;
        }


    }
}
