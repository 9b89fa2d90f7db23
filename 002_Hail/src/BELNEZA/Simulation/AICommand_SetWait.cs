/*
 * Sets the owning agent's wait flag, on for any value of 1 or more; if the agent is no longer in
 * the system's Agents, Result is set to 0 instead.
 */
namespace BELNEZA.Simulation{
    [AICommandsAttribute("SETWAIT", AICommandCategory.BOOL)]
    public class AICommand_SetWait: AICommandBase{

        private int _i;
        public AICommand_SetWait(int i){
            _i = i;
            Name = "SETWAIT - "+_i;
        }

        public override AIRegisters Execute (AIRegisters reg){
            if(!AISystem.Instance.Agents.ContainsKey(reg.AgentID))
            {
                reg.Result = 0;
                return reg;
            }
            AIAgent agent = AISystem.Instance.Agents[reg.AgentID];
            agent.SetWait(_i>=1);
            return reg;
        }
    }
}
