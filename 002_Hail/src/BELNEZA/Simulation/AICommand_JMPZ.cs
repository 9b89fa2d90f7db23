/*
 * Relative jump taken only when Result equals AIRESULT_FALSE, adding the index plus the command
 * count to PC. Result is reset to false afterwards whether or not the branch was taken.
 */
using System;
using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("JMPZ", AICommandCategory.PARAMETER)]
    public class AICommand_JMPZ : AICommandBase
    {
        public AICommand_JMPZ(int i, int commandCount = 0)
        {
            Index = i + commandCount;
            Name = "JMPZ - " + Index;
        }

        public int Index { get; private set; }

        public override AIRegisters Execute(AIRegisters reg)
        {
            if ((int)reg.Result == (int)AIResult.AIRESULT_FALSE)
            {
                reg.PC += Index;
            }
            reg.Result = (int)AIResult.AIRESULT_FALSE;
            return reg;
        }
    }
}
