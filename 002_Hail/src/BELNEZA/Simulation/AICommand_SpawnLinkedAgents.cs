/*
 * Queues a spawn with the same objective mapping as SPAWN (0 and 1 to aggro, move and spawner
 * constants to themselves, others to defend); it differs only in passing true as the third
 * AIConfig_Spawn argument. The command carries the agent's ID as its source, and CREATE_UNIT is
 * sent only when the config yields agents.
 */
namespace BELNEZA.Simulation{
    [AICommandsAttribute("SPAWN_LINKED", AICommandCategory.PROGRAM)]
    public class AICommand_SpawnLinkedAgents: AICommandBase{

        private int _i;

        public AICommand_SpawnLinkedAgents(int i){
            _i = i;
            Name = "SPAWN_LINKED - "+_i;
        }

        public override AIRegisters Execute(AIRegisters reg)
        {
            AIConfig_Spawn config = null;

            switch(_i){
                case 0:
                case 1:
                    config = new AIConfig_Spawn(reg, AIData.OBJECTIVE_AGGRO, true);
                    break;
                case AIData.OBJECTIVE_MOVE:
                    config = new AIConfig_Spawn(reg, AIData.OBJECTIVE_MOVE, true);
                    break;
                case AIData.OBJECTIVE_SPAWNER:
                    config = new AIConfig_Spawn(reg, AIData.OBJECTIVE_SPAWNER, true);
                    break;
                default:
                    config = new AIConfig_Spawn(reg, AIData.OBJECTIVE_DEFEND, true);
                    break;
            }

            if(config != null && config.AgentDatas.Count>0){

                SpawnUnitsAISystemCommand command = new SpawnUnitsAISystemCommand(config, AISystem.Instance, string.Format("{0}", reg.AgentID));
                AISystem.Instance.AddAISystemCommand(command);

                reg.SendEvent(AIEvent.AIEventTypes.CREATE_UNIT);
            }

            return reg;
        }
    }
}
