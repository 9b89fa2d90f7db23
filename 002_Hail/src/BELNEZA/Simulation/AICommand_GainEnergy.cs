/*
 * Grants energy to the agent's slot through the AI system, then sends a mana generation event from
 * the agent with 1 as its extra argument.
 */
using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("GAIN_ENERGY")]
    public class AICommand_GainEnergy : AICommandBase
    {
        public AICommand_GainEnergy()
        {
            Name = "GAIN_ENERGY";
        }
        public override AIRegisters Execute(AIRegisters reg)
        {
            AISystem.Instance.GainEnergy(reg.Slot);
            reg.SendEvent(AIEvent.AIEventTypes.MANA_GENERATION, 1);
            return reg;
        }
    }
}
