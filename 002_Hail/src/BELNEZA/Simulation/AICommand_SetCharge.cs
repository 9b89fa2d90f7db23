/*
 * Stores the constructor value in Charge and sends CHARGE_START only for 1; REG_DAMAGE treats
 * Charge 1 as a charged attack with a 1-tick delay.
 */
namespace BELNEZA.Simulation{
    [AICommandsAttribute("SET_CHARGE", AICommandCategory.BOOL)]
    public class AICommand_SetCharge: AICommandBase{

        private int _i;
        public AICommand_SetCharge(int i){
            _i = i;
            Name = "SET_CHARGE - "+_i;
        }

        public override AIRegisters Execute (AIRegisters reg){
            reg.Charge = _i;
            if(reg.Charge == 1){
                reg.SendEvent(AIEvent.AIEventTypes.CHARGE_START);
            }
            return reg;
        }
    }
}
