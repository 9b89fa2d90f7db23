/*
 * Computes the agent's per-tick movement toward its static coordinate or its target agent. Execute
 * picks the destination, and GetMoveFromTarget may replace it with a lane waypoint. The direction
 * is then scaled to grid speed and program speed in fixed point. AdjustMoveForSpecialMoves runs
 * last and can turn the step into a river jump. Result is set to AIRESULT_FALSE when the target
 * agent is null or already reached.
 */
using System;
using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("GETMOVE")]
    public class AICommand_GetMove : AICommandBase
    {
        public AICommand_GetMove()
        {
            Name = "GETMOVE";
        }

        private void AdjustPathFollowForSpecialMoves(AIRegisters reg, ref bool followPath)
        {
        }
		
		/// <summary>
		/// Applies only to move-type-1 agents that can jump the river. While the next step would
		/// land on the river, the move becomes a purely vertical jump. The jump speed is fixed on
		/// the first jumping tick, when JUMP_START is sent, and reused until the agent leaves the
		/// river, which sends JUMP_END.
		/// </summary>
		private void AdjustMoveForSpecialMoves(AIRegisters reg)
		{
            //JUMP CHECK
            if (reg.Data.CanJumpRiver > 0 && reg.Data.MoveType == 1)
            {
                var isOnRiver = AIWorld.OnRiver(reg.PosX, reg.PosY);
                var isJumping = AIWorld.OnRiver(reg.PosX + reg.MoveX, reg.PosY + reg.MoveY);
                if (isJumping)
                {
                    if (reg.RiverJumpY == 0)
                    {
                        reg.SendEvent(AIEvent.AIEventTypes.JUMP_START);
                        // Jump speed is grid speed times program speed over 100, negated when
                        // moving toward smaller Y; for example, grid speed 30 at program speed 150
                        // gives 45.
                        FInt speed = FInt.Create(reg.CurrentGridSpeed);
                        if (reg.MoveY < 0)
                            speed = speed.Inverse;
                        FInt moveSpeed = FInt.Create(reg.GetProgramSpeed());
                        FInt dividend = FInt.Create(100);
                        var v = (speed * moveSpeed) / (dividend);
                        reg.RiverJumpY = v.IntValue;
                    }
                    reg.MoveX = 0;
                    reg.MoveY = reg.RiverJumpY;
                }
                else
                {
                    if (reg.RiverJumpY != 0)
                        reg.SendEvent(AIEvent.AIEventTypes.JUMP_END);
                    reg.RiverJumpY = 0;
                }
            }
		}
		
        /// <summary>
        /// Keeps the target coordinates unless the agent has move type 1, an objective at or past
        /// TOWER_LEFT, and is still before the enemy towers. In that case it heads for a waypoint
        /// halfway along X and 2000 further along Y. For example, moving from x 1000 toward x 5000
        /// gives a waypoint x of 3000.
        /// </summary>
        private void GetMoveFromTarget(AIRegisters reg, int to, int tx, int ty, out int x, out int y)
        {
            x = tx;
            y = ty;
            int tmpX = 0;
            int tmpY = 0;
            if (reg.Data.MoveType == 1)
            {
                var team = AISystem.SlotToTeam(reg.Slot);
                bool followPath = false;
                if (to >= (int)AIRegisters.AIObjectiveTypes.TOWER_LEFT)
                {
                    if (AIWorld.BeforeEnemyTowers(team, reg.PosX, reg.PosY))
                    {
                        tmpY = reg.PosY;
                        // Team 0 advances toward larger Y and the other team toward smaller Y.
                        tmpY += team == 0 ? 2000 : -2000;
                        followPath = true;
                    }

                    AdjustPathFollowForSpecialMoves(reg, ref followPath);

                    if (followPath)
                    {
                        int tmpTX = tx; 
                        if (to == (int)AIRegisters.AIObjectiveTypes.BASE_MIDDLE)
                        {
                            tmpTX = AIWorld.GetClosestCenterLaneXOffset(reg.PosX);
                        }
                        var pathX = reg.PosX + ((tmpTX - reg.PosX) / 2);
                        // The waypoint is used when either of its coordinates is positive;
                        // otherwise the target's own coordinates stay.
                        if (pathX > 0 || tmpY > 0)
                        {
                            x = pathX;
                            y = tmpY;
                        }
                    }
                }
            }
        }

        public override AIRegisters Execute(AIRegisters reg)
        {
            reg.SendEvent(AIEvent.AIEventTypes.MOVE);
            reg.MoveX = 0;
            reg.MoveY = 0;
            // Nothing moves, and Result is not touched, when the target ID is empty or either
            // agent is unknown to the AI system.
            if(string.IsNullOrEmpty(reg.TargetID) || !AISystem.Instance.Agents.ContainsKey(reg.TargetID) || !AISystem.Instance.Agents.ContainsKey(reg.AgentID))
                return reg;
            
            var MoveFromAgent = AISystem.Instance.Agents[reg.AgentID];
            var moveToAgent = AISystem.Instance.Agents[reg.TargetID];

            int x = 0;
            int y = 0;
            // The static coordinate is used only when both of its axes are non-zero.
            if (reg.StaticTargetX != 0 && reg.StaticTargetY != 0)
            {
                GetMoveFromTarget(reg, (int)AIRegisters.AIObjectiveTypes.STATIC_COORD, reg.StaticTargetX, reg.StaticTargetY, out x, out y);
            }
            else
            {
                if (moveToAgent == null)
                {
                    reg.Result = (int)AIResult.AIRESULT_FALSE;
                    return reg;
                }

                GetMoveFromTarget(reg, moveToAgent.Registers.Objective, moveToAgent.Registers.PosX, moveToAgent.Registers.PosY, out x, out y);
            }

            var diffX = x - reg.PosX;
            var diffY = y - reg.PosY;

            // Being within one unit on both axes counts as arrived.
            if (Math.Abs(diffX) <= 1 && Math.Abs(diffY) <= 1)
            {
                reg.Result = (int)AIResult.AIRESULT_FALSE;
                return reg;
            }

            var movementVector = new FIntVector2(diffX, diffY);
            var movementVectorMagnitude = FIntVector2.Length(movementVector);
            if (movementVectorMagnitude.RawValue == 0)
                movementVectorMagnitude.RawValue = 1;
                // Stealth speed overrides charge speed, which overrides the base move speed.
                int speed = (int)reg.Data.MoveSpeed;
                if (reg.Charge == 1)
                    speed = (int)reg.Data.ChargeMoveSpeed;
                if (reg.Stealth == 1)
                    speed = (int)reg.Data.StealthMoveSpeed;

                var gridSpeed = AgentUtility.MoveSpeed.GetGridSpeed(speed);
                reg.CurrentGridSpeed = gridSpeed;
                var mv = movementVector;
                FInt fixedGridSpeed = FInt.Create(gridSpeed);
                mv.X *= fixedGridSpeed;
                mv.Y *= fixedGridSpeed;
                // Normalizes the direction and scales it to grid speed: a difference of (300, 400)
                // has length 500, so grid speed 50 gives (30, 40).
                mv.X /= movementVectorMagnitude;
                mv.Y /= movementVectorMagnitude;
                // Program speed acts as a percentage and is raised by AISystem.Boost during a
                // tailwind; (30, 40) at 150 gives steps of 45 and 60.
                FInt moveSpeed = FInt.Create(reg.GetProgramSpeed() + ((reg.TailwindCount > 0) ? AISystem.Boost : 0));
                FInt dividend = FInt.Create(100);
                FInt axisMove = (mv.X * moveSpeed) / (dividend);
                reg.MoveX = axisMove.IntValue;
                axisMove = (mv.Y * moveSpeed) / (dividend);
                reg.MoveY = axisMove.IntValue;

				AdjustMoveForSpecialMoves(reg);
            return reg;
        }
    }
}
