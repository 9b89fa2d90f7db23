/*
 * Sends the event whose type number was given at construction. A HIT event first stops the agent
 * by zeroing both movement axes, so the event goes out with the agent already still.
 */
using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("EVENT", AICommandCategory.EVENT)]
    public class AICommand_Event : AICommandBase
    {
        public int _i;

        public AICommand_Event(int i)
        {
            _i = i;
            Name = "EVENT - " + _i;
        }
        public override AIRegisters Execute(AIRegisters reg)
        {
            if (_i == (int)AIEvent.AIEventTypes.HIT)
            {
                reg.MoveX = 0;
                reg.MoveY = 0;
            }
                
            reg.SendEvent((AIEvent.AIEventTypes)_i);
            return reg;
        }
    }
}
