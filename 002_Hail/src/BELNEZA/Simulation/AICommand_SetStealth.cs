/*
 * Stores the constructor value in Stealth and sends STEALTH_START only for 1; TARG refuses to keep
 * any target whose Stealth is 1.
 */
namespace BELNEZA.Simulation{
    [AICommandsAttribute("SET_STEALTH", AICommandCategory.BOOL)]
    public class AICommand_SetStealth: AICommandBase{

        private int _i;
        public AICommand_SetStealth(int i){
            _i = i;
            Name = "SET_STEALTH - "+_i;
        }

        public override AIRegisters Execute (AIRegisters reg){
            reg.Stealth = _i;
            if(reg.Stealth == 1){
                reg.SendEvent(AIEvent.AIEventTypes.STEALTH_START);
            }
            return reg;
        }
    }
}
