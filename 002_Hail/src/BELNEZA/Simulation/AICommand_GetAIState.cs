/*
 * Copies the agent's AI state register into Result, so a following ISEQUAL, ISGT or ISLT and a
 * conditional jump can branch on it.
 */
using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("GETAISTATE")]
    public class AICommand_GetAIState : AICommandBase
    {
        public AICommand_GetAIState()
        {
            Name = "GETAISTATE";
        }
        public override AIRegisters Execute(AIRegisters reg)
        {
            reg.Result = reg.AIState;
            return reg;
        }
    }
}
