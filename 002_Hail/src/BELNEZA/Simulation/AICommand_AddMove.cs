using System;

using Newtonsoft.Json;

using BELNEZA.Keystone;

using UnityEngine;
using Random = UnityEngine.Random;

namespace BELNEZA.Simulation {
    /// <summary>
    /// Command that adds the move key (X:Y)
    /// </summary>
    [AICommands("ADDMOVE")]
    public class AICommand_AddMove : AICommandBase {

        public AICommand_AddMove() : base() {
            Name = "ADDMOVE";
        }

        public override AIRegisters Execute(AIRegisters reg) {
            // Result is 1 when the agent is no longer registered, and the position is left
            // unchanged.
            if(!AISystem.Instance.Agents.ContainsKey(reg.AgentID)) {
                reg.Result = 1;
                return reg;
            }

            // The move offset is added once per execution, with no bounds check.
            int nx = reg.PosX + reg.MoveX;
            int ny = reg.PosY + reg.MoveY;

            reg.PosX = nx;
            reg.PosY = ny;

            return reg;
        }

        /// <summary>
        /// This is the negated 2D cross product, and its sign gives which side b lies on relative
        /// to a. For example, (1,0) and (0,1) give -1.
        /// </summary>
        public static float AngleDir(float ax, float ay, float bx, float by) {
            return -ax * by + ay * bx;
        }

        /// <summary>
        /// Rotates a vector 90 degrees clockwise in 2D space
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static IntVector2 PerpendicularClockwise(IntVector2 v) {
            // For example, (1,0) becomes (0,1).
            return new IntVector2(-v.Y, v.X);
        }

        /// <summary>
        /// Rotates a vector 90 degrees counterclockwise in 2D space
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static IntVector2 PerpendicularCounterClockwise(IntVector2 v) {
            // For example, (1,0) becomes (0,-1).
            return new IntVector2(v.Y, -v.X);
        }


    }
}
