/*
 * Queues a unit spawn built from the register, with an objective chosen from the constructor
 * value: 0 and 1 both map to aggro, the move and spawner constants map to themselves, and every
 * other value maps to defend. The spawn command carries the agent's ID as its source. CREATE_UNIT
 * is sent only when the config yields at least one agent.
 */
namespace BELNEZA.Simulation{
    [AICommandsAttribute("SPAWN", AICommandCategory.PROGRAM)]
    public class AICommand_Spawn: AICommandBase{

        private int _i;

        public AICommand_Spawn(int i){
            _i = i;
            Name = "SPAWN - "+_i;
        }

        public override AIRegisters Execute(AIRegisters reg)
        {
            AIConfig_Spawn config = null;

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

                SpawnUnitsAISystemCommand command = new SpawnUnitsAISystemCommand(config, AISystem.Instance, string.Format("{0}", reg.AgentID));
                AISystem.Instance.AddAISystemCommand(command);

                reg.SendEvent(AIEvent.AIEventTypes.CREATE_UNIT);
            }

            return reg;
        }
    }
}
