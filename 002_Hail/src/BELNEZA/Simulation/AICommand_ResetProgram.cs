/*
 * Restarts the agent's program by adding an interrupt of 1 and setting the program counter back to
 * 0.
 */
namespace BELNEZA.Simulation{
    public class AICommand_ResetProgram: AICommandBase{
        public AICommand_ResetProgram(){
            Name = "RESET_PROG";
        }

        public override AIRegisters Execute (AIRegisters reg){
            reg.AddInterrupt(1);
            reg.PC = 0;
            return reg;
        }

        public override string ToString(){
            return string.Format(Name);
        }
    }
}
