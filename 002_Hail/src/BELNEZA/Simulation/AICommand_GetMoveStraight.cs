/*
 * Moves the agent straight along Y at its current grid speed, with no X movement and no target.
 * The team 1 side moves toward smaller Y and every other slot toward larger Y. As in GETMOVE,
 * stealth speed takes precedence over charge speed, which takes precedence over the base speed.
 */
using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("GETMOVE_ST")]
    public class AICommand_GetMoveStraight : AICommandBase
    {
        public AICommand_GetMoveStraight()
        {
            Name = "GETMOVE_ST";
        }
        
        public override AIRegisters Execute(AIRegisters reg)
        {
            reg.SendEvent(AIEvent.AIEventTypes.MOVE);
            reg.MoveX = 0;
            reg.MoveY = 0;
            int speed = (int)reg.Data.MoveSpeed;
            if (reg.Charge == 1)
                speed = (int)reg.Data.ChargeMoveSpeed;
            if (reg.Stealth == 1)
                speed = (int)reg.Data.StealthMoveSpeed;
            var gridSpeed = AgentUtility.MoveSpeed.GetGridSpeed(speed);
            reg.CurrentGridSpeed = gridSpeed;
            reg.MoveX = 0;
            reg.MoveY = reg.CurrentGridSpeed;
            if (AISystem.SlotToTeam(reg.Slot) == 1)
                reg.MoveY = -reg.MoveY;
            return reg;
        }
    }
}
