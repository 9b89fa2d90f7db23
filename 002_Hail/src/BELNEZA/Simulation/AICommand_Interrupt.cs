/*
 * Adds the interrupt number given at construction to the agent through AddInterrupt; KILL uses the
 * same call with the DEATH interrupt.
 */
using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("INT")]
    public class AICommand_Interrupt : AICommandBase
    {
        private int _i;
        public AICommand_Interrupt(int i)
        {
            _i = i;
            Name = "INT - " + _i;
        }
        public override AIRegisters Execute(AIRegisters reg)
        {
            reg.AddInterrupt(_i);
            return reg;
        }
    }
}
