/*
 * Absolute jump: sets the program counter to the index plus the command count, so index 4 with a
 * count of 10 sets PC to 14. Result is reset to AIRESULT_FALSE.
 */
using System;
using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("GOTO", AICommandCategory.PARAMETER)]
    public class AICommand_Goto : AICommandBase
    {
        private int _commandCount;

        public AICommand_Goto(int i, int commandCount = 0)
        {
            Index = i;
            _commandCount = commandCount;
            Name = "GOTO - " + (Index + _commandCount);
        }

        public int Index { get; private set; }

        public override AIRegisters Execute(AIRegisters reg)
        {
            reg.PC = Index + _commandCount;
            reg.Result = (int)AIResult.AIRESULT_FALSE;
            return reg;
        }
    }

}
