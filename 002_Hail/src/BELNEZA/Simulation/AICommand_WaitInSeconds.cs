/*
 * Adds an interrupt of a millisecond value converted to ticks at construction. The quotient gets 1
 * added when the remainder is at least half a tick: e.g. 250 ms at 100 ms per tick gives 2.5 + 1
 * before IntValue, and 240 ms gives 2.4.
 */
namespace BELNEZA.Simulation{
    [AICommandsAttribute("WAIT", StatTypes.NONE)]
    public class AICommand_WaitInSeconds: AICommandBase{

        public AICommand_WaitInSeconds(int i, int msPerTick){
            int rem = i % msPerTick;
            FInt val = (FInt)i / (FInt)msPerTick + (rem<msPerTick/2 ? FInt.ZeroF : FInt.OneF);
            _i = val.IntValue;

            Name = "WAIT - "+_i;
        }

        private int _i;

        public override AIRegisters Execute (AIRegisters reg){
            reg.AddInterrupt(_i);
            return reg;
        }
    }
}
