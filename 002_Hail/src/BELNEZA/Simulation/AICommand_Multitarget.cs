/*
 * Registered under MULTITARG with the TARGET_TYPE stat; Execute changes no register and returns
 * the registers as given.
 */
using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("MULTITARG", StatTypes.TARGET_TYPE)]
    public class AICommand_Multitarget : AICommandBase
    {
        public AICommand_Multitarget()
        {
            Name = "MULTITARG";
        }
        public override AIRegisters Execute(AIRegisters reg)
        {
            return reg;
        }
    }
}
