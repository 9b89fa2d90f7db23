/*
 * Relative jump taken when Result is not AIRESULT_FALSE: PC grows by the index plus the command
 * count, so 7 plus 3 gives 10. Result is reset to false afterwards in both cases.
 */
using System;
using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("JMPNZ", AICommandCategory.PARAMETER)]
    public class AICommand_JMPNZ : AICommandBase
    {
        public AICommand_JMPNZ(int i, int commandCount = 0)
        {
            Index = i + commandCount;
            Name = "JMPNZ " + Index;
        }

        public int Index { get; private set; }

        public override AIRegisters Execute(AIRegisters reg)
        {
            if ((int)reg.Result != (int)AIResult.AIRESULT_FALSE) 
            {
                reg.PC += Index;
            }
            reg.Result = (int)AIResult.AIRESULT_FALSE;
            return reg;
        }
    }
}
