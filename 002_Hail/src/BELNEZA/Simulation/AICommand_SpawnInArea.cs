/*
 * Queues a spawn with the same objective mapping as SPAWN: 0 and 1 give aggro, the move and
 * spawner constants give themselves, and others give defend. Unlike SPAWN, it replaces the
 * config's spawn layout with one random position per agent before queueing.
 */
namespace BELNEZA.Simulation{
    [AICommandsAttribute("SPAWN_IN_AREA", AICommandCategory.PROGRAM)]
    public class AICommand_SpawnInArea: AICommandBase{

        private int _i;

        public AICommand_SpawnInArea(int i){
            _i = i;
            Name = "SPAWN_IN_AREA - "+_i;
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

                config.SpawnLayout.Clear();
                for(int i=0; i<config.AgentDatas.Count; i++){
                    // Each point comes from AIWorld.GetRandomPointInArea for the agent's team,
                    // within SplashDiameter around the agent's position, so the layout holds
                    // exactly as many points as AgentDatas.
                    config.SpawnLayout.Add(AIWorld.GetRandomPointInArea(AISystem.SlotToTeam(reg.Slot), reg.Data.SplashDiameter, reg.PosX, reg.PosY));
                }

                SpawnUnitsAISystemCommand command = new SpawnUnitsAISystemCommand(config, AISystem.Instance, string.Format("{0}", reg.AgentID));
                AISystem.Instance.AddAISystemCommand(command);

                reg.SendEvent(AIEvent.AIEventTypes.CREATE_UNIT);
            }

            return reg;
        }
    }
}
