/*
 * Relative jump: adds the index plus the command count, combined at construction, to the program
 * counter, so PC 7 with 3 becomes 10. Result is reset to AIRESULT_FALSE.
 */
using System;
using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("JMP", AICommandCategory.PARAMETER)]
    public class AICommand_JMP : AICommandBase
    {
        public AICommand_JMP(int i, int commandCount = 0)
        {
            Index = i + commandCount;
            Name = "JMP - " + Index;
        }

        public int Index { get; private set; }

        public override AIRegisters Execute(AIRegisters reg)
        {
            reg.PC += Index;
            reg.Result = (int)AIResult.AIRESULT_FALSE;
            return reg;
        }
    }
}
