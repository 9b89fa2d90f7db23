/*
 * Asks the AI system for the objective closest to the agent. It stores that objective's ID as the
 * target and its distance as TargetDistance, which INRANGE later compares. Result is reset to 0.
 */
using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("GETOBJ")]
    public class AICommand_GetObjective : AICommandBase
    {
        public AICommand_GetObjective()
        {
            Name = "GETOBJ";
        }
        public override AIRegisters Execute(AIRegisters reg)
        {
            var distance = int.MaxValue;
            string id = "";
            AISystem.Instance.GetClosestObjectiveAndDistance(reg, out id, out distance);
            reg.TargetID = id;
            reg.TargetDistance = distance;
            reg.Result = 0;
            return reg;
        }
    }
}
