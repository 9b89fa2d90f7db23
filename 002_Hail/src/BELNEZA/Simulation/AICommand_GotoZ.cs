/*
 * Conditional absolute jump taken only when Result equals AIRESULT_FALSE, setting PC to the index
 * plus the command count. Result is reset to false either way, so it must be recomputed before the
 * next branch.
 */
using System;
using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("GOTO_Z", AICommandCategory.PARAMETER)]
    public class AICommand_GotoZ : AICommandBase
    {
        private int _commandCount;

        public AICommand_GotoZ(int i, int commandCount = 0)
        {
            Index = i;
            _commandCount = commandCount;
            Name = "GOTO_Z - " + (Index + _commandCount);
        }

        public int Index { get; private set; }

        public override AIRegisters Execute(AIRegisters reg)
        {
            if ((int)reg.Result == (int)AIResult.AIRESULT_FALSE)
            {
                reg.PC = Index + _commandCount;
            }
            reg.Result = (int)AIResult.AIRESULT_FALSE;
            return reg;
        }
    }

}
