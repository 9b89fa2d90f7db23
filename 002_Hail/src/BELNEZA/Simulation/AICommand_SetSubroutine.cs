/*
 * Adds milliseconds converted to ticks by integer division to Subroutine; e.g. 250 ms at 100 ms
 * per tick adds 2.
 */
namespace BELNEZA.Simulation{
    [AICommandsAttribute("SET_SUB", AICommandCategory.STAT)]
    public class AICommand_SetSubroutine: AICommandBase{

        private int _i;
        public AICommand_SetSubroutine(int i, int msPerTick){
            _i = i / msPerTick;
            Name = "SET_SUB - "+_i;
        }

        public override AIRegisters Execute (AIRegisters reg){
            reg.Subroutine += _i;
            return reg;
        }
    }
}
