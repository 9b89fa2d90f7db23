/*
 * Runs an AI command list against a registers object once per call. Load rebuilds the list from
 * AIProgramHelper.BuildCommandList. Execute first ticks the timed effect counters and then, unless
 * the unit is frozen or stunned, runs commands from PC onward. Each command returns the registers
 * for the next one. The loop stops on an interrupt, a PC of -1, the end of the list, or after 50
 * commands.
 */
using System.Collections.Generic;

namespace BELNEZA.Simulation
{
    public class AIProgram
    {
        private List<AICommandBase> _Program = new List<AICommandBase>();

        public AIProgram()
        {
        }

        public void Load(AIRegisters reg)
        {
            _Program.Clear();
            _Program.AddRange(AIProgramHelper.BuildCommandList(reg));
        }

        public void Execute(AIRegisters registers)
        {
            if (_Program == null || _Program.Count == 0) return;

            // Program indices 1 and 2 do nothing until Ready, not even counting down effects.
            if (registers.ProgramIndex == 1 ||
                registers.ProgramIndex == 2)
            {
                if (!registers.Ready) return;
            }

            registers.CountBoost();
            registers.CountStone();
            registers.CountKnockback();
            registers.CountImmune();
            registers.CountSlow();
            registers.CountTransform();
            registers.CountTailwind();
            registers.CountWeb();

            // Because of short-circuit evaluation, CountStun is not called on a tick when
            // CountFreeze returns true.
            if (registers.CountFreeze() == false && registers.CountStun() == false)
            {
                int i = 0;

                // An out-of-range PC, including -1 left by an earlier call, restarts the program
                // from the first command and clears FreezeFrame.
                if (registers.PC >= _Program.Count || registers.PC < 0)
                {
                    registers.PC = 0;
                    registers.FreezeFrame = false;
                }

                registers.CountInterrupt();
                while(registers.Interrupt == 0 && registers.PC != -1 && registers.PC < _Program.Count && i < 50)
                {
                    registers = _Program[registers.PC++].Execute(registers);
                    i++;
                }

                if (registers.Subroutine > 0) registers.Subroutine--;
            }
        }
    }
}
