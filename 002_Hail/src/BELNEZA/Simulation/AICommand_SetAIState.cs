/*
 * Sets the AI state to the constructor value, sending AWAKE first when an idle agent moves to a
 * state above 0.
 */
namespace BELNEZA.Simulation{
    [AICommandsAttribute("SETAISTATE", AICommandCategory.PARAMETER)]
    public class AICommand_SetAIState: AICommandBase{

        private int _i;
        public AICommand_SetAIState(int i){
            _i = i;
            Name = "SETAISTATE "+_i;
        }

        public override AIRegisters Execute (AIRegisters reg){
            if(reg.AIState == AISystem.AISTATE_IDLE && _i>0){
                reg.SendEvent(AIEvent.AIEventTypes.AWAKE);
            }
            reg.SetAIState(_i);
            return reg;
        }
    }
}
