/*
 * The agent becomes interactable when the constructor value is 1 and non-interactable for any
 * other value.
 */
namespace BELNEZA.Simulation{
    [AICommandsAttribute("SET_INTERACT", AICommandCategory.BOOL)]
    public class AICommand_SetInteractable: AICommandBase{

        private int _i;
        public AICommand_SetInteractable(int i){
            _i = i;
            Name = "SET_INTERACT - "+_i;
        }

        public override AIRegisters Execute (AIRegisters reg){
            reg.Interactable = _i == 1;
            return reg;
        }
    }
}
