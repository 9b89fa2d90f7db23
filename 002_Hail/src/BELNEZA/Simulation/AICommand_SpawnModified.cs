/*
 * Queues a spawn like SPAWN, but only when Result is positive, and attaches an agent config whose
 * HealthPercent is that Result. For example, Result 50 spawns with HealthPercent 50, while 0 or
 * below spawns nothing and sends no event. The objective mapping matches SPAWN: 0 and 1 to aggro,
 * move and spawner constants to themselves, others to defend.
 */
namespace BELNEZA.Simulation{
    [AICommandsAttribute("SPAWN_MOD", AICommandCategory.PROGRAM)]
    public class AICommand_SpawnModified: AICommandBase{

        private int _i;

        public AICommand_SpawnModified(int i){
            _i = i;
            Name = "SPAWN_MOD - "+_i;
        }

        public override AIRegisters Execute(AIRegisters reg)
        {
            AIConfig_Spawn config = null;
            int result = reg.Result;
            if(result<=0) return reg;

            switch(_i){
                case 0:
                case 1:
                    config = new AIConfig_Spawn(reg, AIData.OBJECTIVE_AGGRO, false);
                    break;
                case AIData.OBJECTIVE_MOVE:
                    config = new AIConfig_Spawn(reg, AIData.OBJECTIVE_MOVE, false);
                    break;
                case AIData.OBJECTIVE_SPAWNER:
                    config = new AIConfig_Spawn(reg, AIData.OBJECTIVE_SPAWNER, false);
                    break;
                default:
                    config = new AIConfig_Spawn(reg, AIData.OBJECTIVE_DEFEND, false);
                    break;
            }

            if(config != null && config.AgentDatas.Count>0){

                AIConfig_Agent agentConfig = new AIConfig_Agent();
                agentConfig.HealthPercent = result;

                SpawnUnitsAISystemCommand command = new SpawnUnitsAISystemCommand(config, AISystem.Instance, string.Format("{0}", reg.AgentID));
                command.AgentConfig = agentConfig;
                AISystem.Instance.AddAISystemCommand(command);

                reg.SendEvent(AIEvent.AIEventTypes.CREATE_UNIT);
            }

            return reg;
        }
    }
}
