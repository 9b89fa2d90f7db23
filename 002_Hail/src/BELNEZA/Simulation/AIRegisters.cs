/*
 * Holds the mutable per-agent simulation state: identity, grid position and movement, health and
 * shield, timed status counters and the agent's program position. ApplyData fills it from
 * AgentData. Damage arrives through RegisterDamage, which keeps the Registered copies and the
 * pending kill, and through ApplyDamage, which changes live Health and Shield and hands a death to
 * ApplyKill. Set* methods start timed effects, Count* methods wind them down one call at a time,
 * and ExecutePassives runs per-tick lifetime, shield-recharge and aura work. Every notification
 * goes through SendEvent, and transformations swap in a Clone snapshot that Copy later restores.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using BELNEZA.Keystone;

namespace BELNEZA.Simulation
{
	/// <summary>
	/// Serializable register block that also acts as a KD-tree item through the KDPosX, KDPosY and
	/// KDID properties near the end of the class.
	/// </summary>
	[Serializable]
	public class AIRegisters : IKDTreeItem<AIRegisters>
	{
		/// <summary>
		/// Number of ticks a predicted kill may stay pending. ExecutePassives drops it after this
		/// many ticks: with KillFrame 500, the kill is cleared and RegisteredHealth resynced at
		/// tick 561.
		/// </summary>
		public const int KILL_FRAME_BUFFER = 60;
		/// <summary>
		/// ExecutePassives wraps TailwindTime back to 0 once it passes this value. With 3, the
		/// tailwind order fires on every 4th call.
		/// </summary>
		public const int TAILWIND_LIMIT = 3;

		/// <summary>
		/// Register selectors for GetValue. Only SLOT and CHARGE map to a field there, and every
		/// other entry reads as 0.
		/// </summary>
		public enum AIRegisterTypes
		{
			SLOT = 0,
			CHARGE = 1,
			STEALTH = 2,
			HEALTH = 3,
			SHIELD = 4
		}

		/// <summary>
		/// What a move heads for, in Objective numbers: a static point, a side tower or the king
		/// tower.
		/// </summary>
		public enum AIObjectiveTypes
		{
			STATIC_COORD = 0,
			TOWER_LEFT = AISystem.LEFT_TOWER_OBJECTIVE,
			BASE_MIDDLE = AISystem.KING_TOWER_OBJECTIVE
		}

		/// <summary>
		/// ApplyData sets MELEE when Data.Range is 2 or less and RANGED otherwise. NONE is never
		/// assigned in this class.
		/// </summary>
		public enum AttackTypes
		{
			NONE = 0,
			MELEE = 1,
			RANGED = 2
		}

		public string AgentID;
		public int AgentIndex; // Agent Added order index
		public string PreviousHordeAgentID;

		/// <summary>
		/// Pending kill: the agent expected to land it and the tick it was registered. A KillFrame
		/// of 0 means no kill is pending, and CancelKill clears both.
		/// </summary>
		public string KillAgentID;
		public int KillFrame;

		public int SpawnTick;
		public int LastTick;
		public int Slot;
		public int Result;
		public int Objective; // Destination or Target AICommand index
		public string TargetID;
		public string LastTargetID;
		/// <summary>
		/// Holds int.MaxValue while there is no target, as set by the constructor and ClearTarget.
		/// </summary>
		public int TargetDistance;

		public string ClosestID;

		public string LastDamagerID;

		/// <summary>
		/// Live values are changed by ApplyDamage. The Registered copies are changed separately by
		/// RegisterDamage and drive the kill prediction. ExecutePassives copies Health back into
		/// RegisteredHealth when a pending kill outlives KILL_FRAME_BUFFER.
		/// </summary>
		public int Health;
		public int RegisteredHealth;
		public int Shield;
		public int RegisteredShield;

		public int PosX;
		public int PosY;
		/// <summary>
		/// Pending movement offset. GetMoveToPosition adds it to the position, GetFullAttackTicks
		/// passes it as the target's velocity, and Reset zeroes it.
		/// </summary>
		public int MoveX;
		public int MoveY;

		/// <summary>
		/// Displacement that CountKnockback adds to the position each tick. It is shrunk by Decay
		/// after every step.
		/// </summary>
		public int KnockbackX;
		public int KnockbackY;

		public int OverlapX;
		public int OverlapY;
		public int StaticTargetX;
		public int StaticTargetY;

		public int RiverJumpY;
		public int RiverSkipCount;

		/// <summary>
		/// These lists are created in the constructor and never replaced. Copy clears and refills
		/// them instead of taking the other instance's list objects.
		/// </summary>
		public List<string> MultiTargetIDs;
		public List<string> OverlapIDs;
		public List<string> DamageOverlapIDs;
		public List<string> LinkedAgentIDs;
		public string LinkedParentAgentID;
		/// <summary>
		/// Knockback decay factor, passed to AIMath.IntSubtractMult by CountKnockback.
		/// </summary>
		public int Decay;

		/// <summary>
		/// Interrupt counts in hundredths: AddInterrupt adds 100 per count and CountInterrupt
		/// subtracts the program speed. Any amount subtracted past zero collects in
		/// InterruptOverflow, and AddInterrupt trades 100 of it for one count.
		/// </summary>
		public int Interrupt;
		public int InterruptOverflow;
		/// <summary>
		/// Remaining ticks for each timed status. The matching Set* method only raises a count or
		/// re-applies an equal one, and the matching Count* method lowers it by one per call.
		/// </summary>
		public int StunCount;
		public int FreezeCount;
		public int ImmuneCount;
		public int KnockbackCount;
		public int BoostCount;
		public int SlowCount;
		public int TailwindCount;
		public int TransformCount;
		public int WebCount;

		/// <summary>
		/// Shield recharge progress. ExecutePassives advances it by 33 per call while it is below
		/// Data.ShieldRechargeTime, and ApplyDamage resets it to 0 on every hit.
		/// </summary>
		public int RechargeTime;
		public int TailwindTime;
		public int PassiveDamageTime;
		/// <summary>
		/// Damager agents use LifetimeCount to count ticks upward. Other agents use it as a 3000
		/// budget that drops by 100 per call; see ExecutePassives.
		/// </summary>
		public int LifetimeCount;
		public int InstantLifetimeCount;

		public int StoneCount;

		public int Stealth;

		public int Charge;
		public int Combo;
		public int PC;
		public int Subroutine;
		public int Timer;

		/// <summary>
		/// SetAIState posts AWAKE only when this moves from 0 to a positive value.
		/// </summary>
		public int AIState = 1;

		public string CommandLog;
		public string AILog;

		/// <summary>
		/// Compared against AIAgent.ProgramStates values. SPAWN and DEATH change which diameter
		/// GetEffectiveDamageRange returns, and ApplyKill acts only when this is not already DEATH.
		/// </summary>
		public int ProgramIndex;
		public int AttackStartDelay;
		public int AttackEndDelay;
		public int DestroyTick;

		public bool AttackEndEventSwitch;
		public bool AttackFrame;

		public bool Untargettable = false;
		public bool Active = true;
		public bool Ready = false;
		public bool Interactable = false;
		public bool NewTargetFlag = false;
		public bool Attacking;
		public bool Destroy = false;
		public bool Hidden = false;
		public bool FreezeFrame = false;

		/// <summary>
		/// Last event posted by SendEvent, used to suppress repeats. It is not serialized, so a
		/// deserialized instance starts from the enum default.
		/// </summary>
		[NonSerialized]
		[JsonIgnore]
		private AIEvent.AIEventTypes _lastEvent;

		/// <summary>
		/// Always reads Data.Size and discards assignments. Any read needs Data to be set.
		/// </summary>
		[JsonIgnore]
		public int Size
		{
			get { return Data.Size; }
			set { }
		}

		/// <summary>
		/// Set by ApplyData from Data.MoveSpeed. It is skipped by JSON only.
		/// </summary>
		[JsonIgnore]
		public int CurrentGridSpeed;

		/// <summary>
		/// Excluded from both serializers, so it must be restored through ApplyData before anything
		/// here that reads Data runs.
		/// </summary>
		[NonSerialized]
		[JsonIgnore]
		public AgentData Data;

		[JsonIgnore]
		public AttackTypes AttackType;

		public string CardID;
		public string DataID;

		public int Level;

		public AIRegisters OriginalRegisters; // If this registers is transformed, store the original

		/// <summary>
		/// Defaults hold until ApplyData runs; for example Health is 1000. Reset is called last so
		/// that the transient fields start zeroed as well.
		/// </summary>
		public AIRegisters()
		{
			Slot = 0;
			Objective = 0;
			TargetID = string.Empty;
			LastTargetID = string.Empty;
			TargetDistance = int.MaxValue;
			ClosestID = string.Empty;
			OverlapIDs = new List<string>();
			DamageOverlapIDs = new List<string>();
			MultiTargetIDs = new List<string>();
			LinkedAgentIDs = new List<string>();
			LastDamagerID = string.Empty;
			Health = 1000;
			RegisteredHealth = 1000;
			AIState = 1;
			Active = true;
			Ready = false;
			Interactable = false;
			Destroy = false;
			PosX = 0;
			PosY = 0;
			StaticTargetX = 0;
			StaticTargetY = 0;
			Untargettable = false;
			Reset();
		}

		/// <summary>
		/// Clears per-program state and the status counters handled by ClearCounts.
		/// ApplyTransformation and RevertTransformation both call it before reloading data.
		/// </summary>
		public void Reset()
		{
			Result = 0;
			KillFrame = 0;
			MoveX = 0;
			MoveY = 0;
			Interrupt = 0;
			ClearCounts();
			Charge = 0;
			Combo = 0;
			PC = 0;
			Subroutine = 0;
			CommandLog = string.Empty;
		}

		/// <summary>
		/// Leaves TailwindCount, WebCount and TransformCount untouched. ApplyTransformation sets
		/// TransformCount itself after Reset.
		/// </summary>
		private void ClearCounts()
		{
			StunCount = 0;
			FreezeCount = 0;
			ImmuneCount = 0;
			KnockbackCount = 0;
			BoostCount = 0;
			SlowCount = 0;
			StoneCount = 0;
		}

		/// <summary>
		/// Loads stats for a slot and position. Live and registered health and shield are both set
		/// to full, so calling this on a live agent also refills it. Interactable is true when
		/// MoveType is below 3. RechargeTime is set to the full recharge time only when one exists,
		/// which means ExecutePassives treats the shield as already charged.
		/// </summary>
		public void ApplyData(int slot, int x, int y, AgentData data)
		{
			Data = data;

			AttackType = (AttackTypes)((Data.Range <= 2) ? 1 : 2);

			Health = Data.Health;
			RegisteredHealth = Health;
			Shield = Data.Shield;
			RegisteredShield = Shield;
			CurrentGridSpeed = AgentUtility.MoveSpeed.GetGridSpeed(Data.MoveSpeed);

			PosX = x;
			PosY = y;

			Slot = slot;

			Interactable = (Data.MoveType < 3);

			CardID = Data.CardID;
			DataID = Data.DataID;
			Level = Data.Level;

			if (Data.ShieldRechargeTime > 0)
			{
				RechargeTime = Data.ShieldRechargeTime;
			}
		}

		public IntVector2 GetPosition()
		{
			return new IntVector2(PosX, PosY);
		}

		/// <summary>
		/// Position after the pending move is applied. Position (10,20) with Move (1,-2) gives
		/// (11,18).
		/// </summary>
		public IntVector2 GetMoveToPosition()
		{
			return new IntVector2(PosX + MoveX, PosY + MoveY);
		}

		/// <summary>
		/// Returns zero when no AIWorld instance exists, so Size and Data are not read in that
		/// case.
		/// </summary>
		public IntVector2 GetVectorSize()
		{
			if (AIWorld.Instance == null)
			{
				return new IntVector2(0, 0);
			}

			return new IntVector2(Size, Size);
		}

		/// <summary>
		/// Same guard as GetVectorSize. Otherwise the radius comes from AIMath.GetSizeRadius of
		/// Size.
		/// </summary>
		public int GetRadius()
		{
			if (AIWorld.Instance == null)
			{
				return 0;
			}

			return AIMath.GetSizeRadius(Size);
		}

		/// <summary>
		/// Chooses the diameter for the current phase. SPAWN uses the spawn damage diameter and
		/// DEATH the death diameter. Otherwise Damager-type agents use their splash diameter and
		/// all others their attack range.
		/// </summary>
		public int GetEffectiveDamageRange()
		{
			if (ProgramIndex == (int)AIAgent.ProgramStates.SPAWN)
			{
				return Data.SpawnDamageDiameter;
			}
			if (ProgramIndex == (int)AIAgent.ProgramStates.DEATH)
			{
				return Data.DeathDamageDiameter;
			}

			if (Data.AgentType == (int)AgentUtility.AgentType.Damager)
				return Data.SplashDiameter;

			return Data.Range;
		}

		/// <summary>
		/// Returns null when the system is absent or this AgentID is not registered with it.
		/// </summary>
		public AIAgent GetAIAgent()
		{
			if (AISystem.Instance == null || !AISystem.Instance.Agents.ContainsKey(AgentID))
			{
				return null;
			}

			return AISystem.Instance.Agents[AgentID];
		}

		/// <summary>
		/// Program speed as a percentage. It is 0 while stunned or frozen; otherwise it starts at
		/// 100, adds AISystem.Boost while boosted and subtracts AISystem.Slow while slowed.
		/// </summary>
		public int GetProgramSpeed()
		{
			if (StunCount > 0 || FreezeCount > 0)
			{
				return 0;
			}

			return 100 + ((BoostCount > 0) ? AISystem.Boost : 0) - ((SlowCount > 0) ? AISystem.Slow : 0);
		}

		public int GetValue(AIRegisterTypes type)
		{
			switch (type)
			{
				case AIRegisterTypes.SLOT:
					return Slot;

				case AIRegisterTypes.CHARGE:
					return Charge;
			}

			return 0;
		}

		/// <summary>
		/// The shield absorbs hits first, so this returns whichever layer is currently taking
		/// damage.
		/// </summary>
		public int GetCurrentShieldHealth()
		{
			if (Shield > 0)
			{
				return Shield;
			}

			return Health;
		}

		/// <summary>
		/// Estimates ticks until an attack lands on target. It adds the predicted projectile travel
		/// time, aimed at the target's position plus its current move, to the attack wind-up scaled
		/// by program speed through AIMath.IntDivide. At speed 0 the wind-up is used unscaled, plus
		/// the longer of the stun or freeze count.
		/// </summary>
		public int GetFullAttackTicks(AIRegisters target)
		{
			int projTime;
			int tempX;
			int tempY;

			AIMath.PredictProjectileTargetCoordinate(PosX, PosY, target.PosX, target.PosY, target.MoveX, target.MoveY, Data.GetAttackStartWaitTicks(), Data.ProjectileSpeed, out projTime, out tempX, out tempY);

			int speed = GetProgramSpeed();
			int programTicks = (speed > 0) ? AIMath.IntDivide(Data.GetAttackStartWaitTicks(), speed) : Data.GetAttackStartWaitTicks() + Math.Max(StunCount, FreezeCount);

			return programTicks + projTime;
		}

		public void CancelKill()
		{
			KillFrame = 0;
			KillAgentID = string.Empty;
		}

		/// <summary>
		/// Posts CANCEL_ATTACK and removes every damager order this agent has in AISystem.
		/// </summary>
		public void CancelAttack()
		{
			SendEvent(AIEvent.AIEventTypes.CANCEL_ATTACK);
			AISystem.Instance.RemoveDamagerOrdersBy(AgentID);
		}

		/// <summary>
		/// Applies damage to the registered values; negative damage heals, capped at the Data
		/// maximum. While RegisteredShield is positive only the shield is reduced: shield 50 hit by
		/// 80 becomes 0, and health is untouched. With immune set, lethal damage leaves
		/// RegisteredHealth at 1. Damage an agent deals to itself never registers a kill.
		/// </summary>
		public bool RegisterDamage(string agentId, int damage, int tick, bool immune = false)
		{
			if (RegisteredShield > 0)
			{
				RegisteredShield -= damage;
				if (RegisteredShield < 0)
				{
					RegisteredShield = 0;
				}
				else if (RegisteredShield > Data.Shield)
				{
					RegisteredShield = Data.Shield;
				}
			}
			else
			{
				RegisteredHealth -= damage;
				if (RegisteredHealth <= 0 && immune)
				{
					RegisteredHealth = 1;
				}
				else if (RegisteredHealth > Data.Health)
				{
					RegisteredHealth = Data.Health;
				}
			}

			if (RegisteredHealth <= 0 && agentId != AgentID) //Killed!
			{
				RegisterKill(agentId, tick);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Records the earliest predicted kill. If the kill at tick 120 came from A and B registers
		/// at tick 100, A's attack is cancelled and B is stored at 100. While ImmuneCount is
		/// positive, both health values are reset to 1 and any pending kill is cleared instead.
		/// </summary>
		public void RegisterKill(string agentId, int tick)
		{
			if (ImmuneCount > 0)
			{
				RegisteredHealth = 1;
				Health = 1;
				KillFrame = 0;
				KillAgentID = string.Empty;
				return;
			}

			if (KillFrame == 0 || tick < KillFrame)
			{
				if (!string.IsNullOrEmpty(KillAgentID) && AISystem.Instance.IsValidAgentID(KillAgentID))
				{
					var killer = AISystem.Instance.GetAgentFromID(KillAgentID);
					killer.Registers.CancelAttack();
				}

				KillAgentID = agentId;
				KillFrame = tick;
			}
		}

		/// <summary>
		/// Live counterpart of RegisterDamage with the same shield-first layering and caps. Every
		/// call records LastDamagerID and restarts shield recharge. A heal posts HEAL and clears
		/// KillFrame while the agent is alive. Returns true after handing a death to ApplyKill.
		/// </summary>
		public bool ApplyDamage(string agentId, int damage, bool immune = false)
		{
			LastDamagerID = agentId;

			if (Shield > 0)
			{
				Shield -= damage;
				if (Shield < 0)
				{
					Shield = 0;
					// Posted only when a hit overshoots the shield. A hit that leaves exactly 0
					// posts nothing.
					SendEvent(AIEvent.AIEventTypes.SHIELD_DEPLETED, 0);
				}
				else if (Shield > Data.Shield)
				{
					Shield = Data.Shield;
				}
			}
			else
			{
				Health -= damage;

				if (damage < 0)
				{
					SendEvent(AIEvent.AIEventTypes.HEAL, 0);
				}

				if (Health <= 0 && immune)
				{
					Health = 1;
				}
				else if (Health > Data.Health)
				{
					Health = Data.Health;
				}

				if (damage < 0 && Health > 0)
				{
					KillFrame = 0;
				}
			}

			if (Data.ShieldRechargeTime > 0) //Has shield recharge time
			{
				RechargeTime = 0;
			}

			if (Health <= 0) // Unit destroyed
			{
				ApplyKill(false);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Immunity blocks the kill unless force is set. Work happens only on the first entry into
		/// DEATH. The building cell is freed and KillFrame is stamped with the current tick before
		/// the agent's orders are dropped and its DEATH program is switched to and executed at
		/// once.
		/// </summary>
		public void ApplyKill(bool force = false)
		{
			if (ImmuneCount > 0 && !force)
			{
				RegisteredHealth = 1;
				Health = 1;
				KillFrame = 0;
				KillAgentID = string.Empty;
				return;
			}

			if (ProgramIndex != (int)AIAgent.ProgramStates.DEATH)
			{
				AIWorld.Instance.RemoveBuildingFromOccupied(AIWorld.GridToSnap(GetPosition()));
				KillFrame = AISystem.Instance.TotalTicks;
				AISystem.Instance.RemoveDamagerOrdersBy(AgentID);
				AISystem.Instance.Agents[AgentID].ChangeProgram(AIAgent.ProgramStates.DEATH);
				AISystem.Instance.Agents[AgentID].Execute();
			}
		}

		/// <summary>
		/// A running transformation with more ticks left than duration wins: with TransformCount
		/// 50, a 30-tick transform is ignored, while a 60-tick one first reverts the old one
		/// without re-entering ACT. The snapshot is therefore taken from the untransformed state.
		/// The new data is then loaded at the same slot and position.
		/// </summary>
		public void ApplyTransformation(AgentData data, int duration)
		{
			if (TransformCount > duration)
			{
				//Can't overlap transformations unless it has extra duration
				return;
			}

			if (TransformCount > 0)
			{
				RevertTransformation(true);
			}

			OriginalRegisters = Clone(this);
			Reset();
			ApplyData(Slot, PosX, PosY, data);
			TransformCount = duration;

			if (AISystem.Instance.Agents.ContainsKey(AgentID))
			{
				AISystem.Instance.Agents[AgentID].ChangeProgram(AIAgent.ProgramStates.ACT);
			}

			SendEvent(AIEvent.AIEventTypes.TRANSFORM, Data);
		}

		/// <summary>
		/// Restores the snapshot while keeping the current position, because Copy would put the
		/// agent back where it transformed. ApplyData runs before Copy because Copy does not touch
		/// Data. ClearCounts afterwards drops statuses carried in the snapshot. OriginalRegisters
		/// must be non-null here.
		/// </summary>
		public void RevertTransformation(bool reapply = false)
		{
			Reset();

			//Store these sice the original registers will overwrite then
			var newX = PosX;
			var newY = PosY;

			ApplyData(Slot, PosX, PosY, OriginalRegisters.Data);
			Copy(OriginalRegisters);

			//Restore the store position
			PosX = newX;
			PosY = newY;

			OriginalRegisters = null;
			ClearCounts();

			if (!reapply && AISystem.Instance.Agents.ContainsKey(AgentID))
			{
				AISystem.Instance.Agents[AgentID].ChangeProgram(AIAgent.ProgramStates.ACT);
			}

			SendEvent(AIEvent.AIEventTypes.TRANSFORM_REVERT, Data);
		}

		/// <summary>
		/// With InterruptOverflow at 130 and count 1, the count drops to 0 and the overflow to 30,
		/// so Interrupt is unchanged.
		/// </summary>
		public void AddInterrupt(int count = 1)
		{
			if (InterruptOverflow >= 100)
			{
				count--;
				InterruptOverflow -= 100;
			}

			Interrupt += count * 100;
		}

		/// <summary>
		/// A shorter stun is ignored. Otherwise this agent's future damage orders are pushed back
		/// by the added ticks (StunCount 10 to 25 gives 15) before charge, stealth and combo are
		/// reset.
		/// </summary>
		public void SetStun(int count)
		{
			if (StunCount > count)
			{
				return;
			}

			SendEvent(AIEvent.AIEventTypes.STUN_START);
			SendEvent(AIEvent.AIEventTypes.ATTACK_COMPLETE);

			//Delay raw damage an extra count of stun, otherwise it is cancelled ( that occurs in ResetCharge() )
			var extra = count - StunCount;
			var orders = AISystem.Instance.DamageOrders;
			for (var i = 0; i < orders.Count; i++)
			{
				if (orders[i].SourceID == AgentID && orders[i].Tick > AISystem.Instance.TotalTicks)
				{
					orders[i].AdjustTickOnStun(extra);
				}
			}

			ResetCharge();
			ResetStealth();

			Combo = 0;

			StunCount = count;
		}

		/// <summary>
		/// Same flow as SetStun, but it also clears the target. It posts STUN_START as well.
		/// </summary>
		public void SetFreeze(int count)
		{
			if (FreezeCount > count)
			{
				return;
			}

			ClearTarget();
			SendEvent(AIEvent.AIEventTypes.STUN_START);
			SendEvent(AIEvent.AIEventTypes.ATTACK_COMPLETE);

			//Delay raw damage an extra count of stun, otherwise it is cancelled ( that occurs in ResetCharge() )
			var extra = count - FreezeCount;
			var orders = AISystem.Instance.DamageOrders;
			for (var i = 0; i < orders.Count; i++)
			{
				if (orders[i].SourceID == AgentID && orders[i].Tick > AISystem.Instance.TotalTicks)
				{
					orders[i].AdjustTickOnStun(extra);
				}
			}

			ResetCharge();
			ResetStealth();

			Combo = 0;

			FreezeCount = count;
		}

		/// <summary>
		/// Duration is Force/Decay in fixed point plus 4 ticks: Force 200 with Decay 20 gives 14.
		/// The last 4 ticks are a still phase in CountKnockback. DistanceYOnly rewrites the config
		/// origin to the team's back edge (y 0 or 32000), which changes the passed config. A zero
		/// push then falls back to a pure y push of Force.
		/// </summary>
		public void SetKnockback(AIConfig_Knockback config)
		{
			if (config == null)
			{
				return;
			}

			var kCount = (((FInt)config.Force) / ((FInt)config.Decay)).IntValue + 4;

			if (KnockbackCount > Math.Abs(kCount))
			{
				return;
			}

			if (config.DistanceYOnly)
			{
				config.PosX = PosX;
				config.PosY = (config.Team == (int)AISystem.Team.LEFT) ? 0 : 32000;
			}

			int tempX;
			int tempY;
			AIMath.GetKnockbackComponents(config.PosX, config.PosY, PosX, PosY, config.Force, out tempX, out tempY);

			if (tempX == 0 && tempY == 0 && config.DistanceYOnly)
			{
				tempX = 0;
				tempY = (config.Team == (int)AISystem.Team.LEFT) ? config.Force : -config.Force;
			}
			else if (config.Diagonal)
			{
				var signX = (tempX > 0) ? 1 : -1;
				var signY = (tempY > 0) ? 1 : -1;

				if (config.Team != (int)AISystem.Team.LEFT)
				{
					signX = (tempX >= 0) ? 1 : -1;
					signY = (tempY >= 0) ? 1 : -1;
				}

				var absX = signX * tempX;
				var absY = signY * tempY;

				var pick = (absX > absY) ? absX : absY;

				tempX = signX * pick;
				tempY = signY * pick;
			}

			KnockbackX = tempX;
			KnockbackY = tempY;
			Decay = config.Decay;
			KnockbackCount = Math.Abs(kCount);
		}

		/// <summary>
		/// Retimes every damage order from this agent, not just future ones, before recording the
		/// slow. CountSlow undoes the retiming when the slow expires.
		/// </summary>
		public void SetSlow(int count)
		{
			if (SlowCount > count)
			{
				return;
			}

			var orders = AISystem.Instance.DamageOrders;
			for (var i = 0; i < orders.Count; i++)
			{
				if (orders[i].SourceID == AgentID)
				{
					orders[i].AdjustTickOnSlow(Data.GetAttackStartWaitTicks(), AttackStartDelay);
				}
			}

			SendEvent(AIEvent.AIEventTypes.SLOW_START);

			SlowCount = count;
		}

		/// <summary>
		/// Web, tailwind, immune and stone setters below share the same rule: a shorter count is
		/// ignored, otherwise the start event is posted and the count replaced.
		/// </summary>
		public void SetWeb(int count)
		{
			if (WebCount > count)
			{
				return;
			}

			SendEvent(AIEvent.AIEventTypes.WEB_START);

			WebCount = count;
		}

		/// <summary>
		/// Mirror of SetSlow for boost; CountBoost undoes the retiming on expiry.
		/// </summary>
		public void SetBoost(int count)
		{
			if (BoostCount > count)
			{
				return;
			}

			var orders = AISystem.Instance.DamageOrders;
			for (var i = 0; i < orders.Count; i++)
			{
				if (orders[i].SourceID == AgentID)
				{
					orders[i].AdjustTickOnBoost(Data.GetAttackStartWaitTicks(), AttackStartDelay);
				}
			}

			SendEvent(AIEvent.AIEventTypes.BOOST_START);

			BoostCount = count;
		}

		public void SetTailwind(int count)
		{
			if (TailwindCount > count)
			{
				return;
			}

			SendEvent(AIEvent.AIEventTypes.TAILWIND_START);

			TailwindCount = count;
		}

		public void SetImmune(int count)
		{
			if (ImmuneCount > count)
			{
				return;
			}

			SendEvent(AIEvent.AIEventTypes.IMMUNE_START);

			ImmuneCount = count;
		}

		public void SetStone(int count)
		{
			if (StoneCount > count)
			{
				return;
			}

			SendEvent(AIEvent.AIEventTypes.STONE_START);

			StoneCount = count;
		}

		/// <summary>
		/// Cancels program delays and movement-affecting statuses. Immune, stone, web, tailwind and
		/// transform counts are left running.
		/// </summary>
		public void ClearDelays()
		{
			PC = 0;
			Interrupt = 0;
			AttackEndDelay = 0;
			AttackStartDelay = 0;
			StunCount = 0;
			FreezeCount = 0;
			BoostCount = 0;
			SlowCount = 0;
			KnockbackCount = 0;
		}

		/// <summary>
		/// Per-tick upkeep, in a fixed order: kill-prediction bookkeeping, lifetime, instant
		/// lifetime, shield recharge, tailwind aura and passive damage. A lifetime kill returns
		/// early and skips every later step.
		/// </summary>
		public void ExecutePassives()
		{
			// The predicted death has not happened on the live values yet, so start the buffer
			// timer that lets it expire.
			if (RegisteredHealth <= 0 && Health > 0 && KillFrame == 0)
			{
				KillFrame = AISystem.Instance.TotalTicks;
			}

			if (KillFrame > 0 && AISystem.Instance.TotalTicks > KillFrame + KILL_FRAME_BUFFER)
			{
				KillFrame = 0;
				RegisteredHealth = Health;
			}

			if (Data.Lifetime > 0)
			{
				var totalLifetime = (FInt)Data.Lifetime;

				if (Data.AgentType == (int)AgentUtility.AgentType.Damager) // Damager lifetime, no health loss, just decay over a lifetimecount
				{
					// Damager lifetime counts ticks: a Lifetime of 3300 divided by 33 kills after
					// 100 calls.
					LifetimeCount++;

					var tmpTickLimitDmg = (FInt)33; //currently the MS per tick, slows the lifetime decay down from ms to ticks

					var tickLimitDmg = totalLifetime / tmpTickLimitDmg; // The total lifetime in ms divided by how many ms the tick time is

					if (LifetimeCount >= tickLimitDmg.IntValue)
					{
						ApplyKill();
						return;
					}
				}
				else // Normal lifetime, take health based on total health divided by mstime
				{
					// The 3000 budget loses 100 per call, so health is drained once every 30
					// calls. Each drain is Health divided by Lifetime/1000: Health 600 with
					// Lifetime 30000 takes 20 per drain. The agent's own ID is passed so
					// RegisterDamage never records a kill.
					if (LifetimeCount <= 0)
					{
						LifetimeCount += 3000;
					}

					LifetimeCount -= 100;

					if (LifetimeCount <= 0)
					{
						var health = (FInt)Data.Health; // total health
						var tempLife = (FInt)1000; //1000 ms
						var tickTime = totalLifetime / tempLife; // total lifetime ms / 1000 = how many times we have to tick
						var damage = (health / tickTime).IntValue; // Health over tick time, total damage to be done
						RegisterDamage(AgentID, damage, AISystem.Instance.TotalTicks, false);
						ApplyDamage(AgentID, damage, false);

						if (Health <= 0) // Kill the unit if it is out of health
						{
							ApplyKill();
							return;
						}
					}
				}
			}

			// Same tick count as the damager lifetime, applied to any agent type with an instant
			// lifetime.
			if (Data.InstantLifetime > 0)
			{
				var totalLifetime = (FInt)Data.InstantLifetime;

				var tmpTickLimit = (FInt)33; //currently the MS per tick, slows the lifetime decay down from ms to ticks

				var tickLimit = totalLifetime / tmpTickLimit; // The total lifetime in ms divided by how many ms the tick time is

				InstantLifetimeCount++;

				if (InstantLifetimeCount >= tickLimit.IntValue)
				{
					ApplyKill();
					return;
				}
			}

			// Adds 33 per call until the recharge time is reached, then refills both shield values
			// and posts the health and recharge events.
			if (Data.ShieldRechargeTime > 0 && RechargeTime < Data.ShieldRechargeTime)
			{
				RechargeTime += 33;

				if (RechargeTime >= Data.ShieldRechargeTime)
				{
					RegisteredShield = Data.Shield;
					Shield = RegisteredShield;
					SendEvent(AIEvent.AIEventTypes.HEALTH_UPDATED, Health);
					SendEvent(AIEvent.AIEventTypes.SHIELD_RECHARGE, Shield);
				}
			}

			if (Data.TailwindDiameter > 0)
			{
				if (TailwindTime == 0)
				{
					// The tailwind lasts 4 × 33 = 132.
					var tickCount = 4;
					tickCount = tickCount * 33;

					var config = new AIConfig_Damage(this, this, -1)
					{
						TailwindDuration = tickCount,
						SizeDiameter = Data.TailwindDiameter
					};

					// This agent is both source and target, and TargetFriendly aims the order at
					// allies. The order is queued as a command at the current tick.
					var newOrder = new AIDamageOrder(this, this, config, 1, 0, false);
					newOrder.SourceConfig.TargetFriendly = 1;

					SendEvent(AIEvent.AIEventTypes.DAMAGE_ORDER, newOrder);

					var newCommand = new DamageAISystemCommand(newOrder, AISystem.Instance.TotalTicks, AISystem.Instance, null, null);

					AISystem.Instance.AddAISystemCommand(newCommand);

					SendEvent(AIEvent.AIEventTypes.TAILWIND_HIT);
				}

				TailwindTime++;

				if (TailwindTime > TAILWIND_LIMIT)
				{
					TailwindTime = 0;
				}

			}

			// Fires when PassiveDamageTime is 0 and wraps after 30, so the pulse repeats every 31
			// calls. Knockback and the splash display are turned off for it.
			if (Data.PassiveDamage > 0)
			{
				if (PassiveDamageTime == 0)
				{
					var totalDamage = new AIConfig_Damage(this, this, -1) { SizeDiameter = Data.PassiveDamageDiameter, Damage = Data.PassiveDamage };

					var newOrder = new AIDamageOrder(this, this, totalDamage, 1, 0, false);

					newOrder.SourceConfig.TargetType = Data.PassiveDamageTargetType;

					newOrder.SourceConfig.KnockbackConfig = null;

					newOrder.ShowSplash = false;

					SendEvent(AIEvent.AIEventTypes.DAMAGE_ORDER, newOrder);

					var newCommand = new DamageAISystemCommand(newOrder, AISystem.Instance.TotalTicks, AISystem.Instance, null, null);

					AISystem.Instance.AddAISystemCommand(newCommand);

					SendEvent(AIEvent.AIEventTypes.PASSIVE_DAMAGE_HIT);
				}

				PassiveDamageTime++;

				if (PassiveDamageTime > 30)
					PassiveDamageTime = 0;
			}
		}

		/// <summary>
		/// With Interrupt 100 and speed 130, Interrupt becomes 0 and 30 goes to InterruptOverflow.
		/// While stunned the speed is 0, so nothing changes.
		/// </summary>
		public void CountInterrupt()
		{
			if (Interrupt == 0)
			{
				return;
			}

			Interrupt -= GetProgramSpeed();

			if (Interrupt < 0)
			{
				InterruptOverflow += Math.Abs(Interrupt);
				Interrupt = 0;
			}
		}

		/// <summary>
		/// Returns true while stun remains after the decrement. It returns false with no stun, or
		/// on the final tick, which posts STUN_END: StunCount 1 goes to 0 and returns false. The
		/// Count* methods below follow the same contract.
		/// </summary>
		public bool CountStun()
		{
			if (StunCount > 0)
			{
				StunCount--;

				if (StunCount == 0)
				{
					SendEvent(AIEvent.AIEventTypes.STUN_END);
				}
				else
				{
					return true;
				}
			}
			return false;
		}

		public bool CountTailwind()
		{
			if (TailwindCount > 0)
			{
				TailwindCount--;

				if (TailwindCount == 0)
				{
					SendEvent(AIEvent.AIEventTypes.TAILWIND_END);
				}
				else
				{
					return true;
				}
			}
			return false;
		}

		public bool CountFreeze()
		{
			if (FreezeCount > 0)
			{
				FreezeCount--;

				if (FreezeCount == 0)
				{
					SendEvent(AIEvent.AIEventTypes.STUN_END);
				}
				else
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// On expiry this restores the timing of this agent's damage orders changed by SetSlow,
		/// then posts SLOW_END.
		/// </summary>
		public bool CountSlow()
		{
			if (SlowCount > 0)
			{
				SlowCount--;

				if (SlowCount == 0)
				{
					var orders = AISystem.Instance.DamageOrders;
					for (var i = 0; i < orders.Count; i++)
					{
						if (orders[i].SourceID == AgentID)
						{
							orders[i].AdjustTickOnSlow(Data.GetAttackStartWaitTicks(), AttackStartDelay, false);
						}
					}

					SendEvent(AIEvent.AIEventTypes.SLOW_END);
				}
				else
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// On expiry this restores the timing changed by SetBoost.
		/// </summary>
		public bool CountBoost()
		{
			if (BoostCount > 0)
			{
				BoostCount--;

				if (BoostCount == 0)
				{
					var orders = AISystem.Instance.DamageOrders;
					for (var i = 0; i < orders.Count; i++)
					{
						if (orders[i].SourceID == AgentID)
						{
							orders[i].AdjustTickOnBoost(Data.GetAttackStartWaitTicks(), AttackStartDelay, false);
						}
					}

					SendEvent(AIEvent.AIEventTypes.BOOST_END);
				}
				else
				{
					return true;
				}
			}
			return false;
		}

		public bool CountWeb()
		{
			if (WebCount > 0)
			{
				WebCount--;

				if (WebCount == 0)
				{
					SendEvent(AIEvent.AIEventTypes.WEB_END);
				}
				else
				{
					return true;
				}
			}
			return false;
		}

		public bool CountImmune()
		{
			if (ImmuneCount > 0)
			{
				ImmuneCount--;

				if (ImmuneCount == 0)
				{
					SendEvent(AIEvent.AIEventTypes.IMMUNE_END);
				}
				else
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Starting at 14, the agent moves while the count drops to 13 through 5, which is 9 steps.
		/// At 4 the vector is zeroed, ticks 3 to 1 hold still, and 0 posts STUN_END.
		/// </summary>
		public bool CountKnockback()
		{
			if (KnockbackCount > 0)
			{
				KnockbackCount--;

				if (KnockbackCount > 4) //special grace period to avoid overlap jitter when new overlap agents are delayed on destroy
				{
					PosX += KnockbackX;
					PosY += KnockbackY;

					KnockbackX = AIMath.IntSubtractMult(KnockbackX, Decay);
					KnockbackY = AIMath.IntSubtractMult(KnockbackY, Decay);
				}
				else if (KnockbackCount == 4)
				{
					KnockbackX = 0;
					KnockbackY = 0;
				}

				if (KnockbackCount == 0)
				{
					SendEvent(AIEvent.AIEventTypes.STUN_END);
				}
				else
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Reaching zero reverts the transformation, which also returns the agent to ACT.
		/// </summary>
		public bool CountTransform()
		{
			if (TransformCount > 0)
			{
				TransformCount--;

				if (TransformCount == 0)
				{
					RevertTransformation();
				}
				else
				{
					return true;
				}
			}
			return false;
		}

		public bool CountStone()
		{
			if (StoneCount > 0)
			{
				StoneCount--;

				if (StoneCount == 0)
				{
					SendEvent(AIEvent.AIEventTypes.STONE_END);
				}
				else
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Resets the distance to int.MaxValue so any newly found target is nearer.
		/// </summary>
		public void ClearTarget()
		{
			TargetDistance = int.MaxValue;
			TargetID = string.Empty;
			LastTargetID = string.Empty;
		}

		public void ResetStealth()
		{
			Stealth = 0;
			SendEvent(AIEvent.AIEventTypes.STEALTH_END);
		}

		public void ResetCharge()
		{
			Charge = 0;
			SendEvent(AIEvent.AIEventTypes.CHARGE_END);
		}

		public void ResetAttacks()
		{
			Combo = 0;
			SendEvent(AIEvent.AIEventTypes.ATTACK_COMPLETE);
		}

		/// <summary>
		/// Posts AWAKE only when waking from state 0, then stores the new state unconditionally.
		/// </summary>
		public void SetAIState(int state)
		{
			if (AIState == 0 && state > 0)
			{
				SendEvent(AIEvent.AIEventTypes.AWAKE);
			}

			AIState = state;
		}

		/// <summary>
		/// Nothing is posted for an agent AISystem does not hold. MOVE, DEATH, DEATH_DAMAGE and
		/// IDLE are dropped when they repeat the last event. IDLE after ATTACK or ATTACK_END first
		/// posts ATTACK_COMPLETE directly, without recording it. HEALTH_UPDATED is dropped for
		/// static agents. Attacking stays true only while ATTACK was the last posted event, and a
		/// null argument becomes AgentID.
		/// </summary>
		public void SendEvent(AIEvent.AIEventTypes eventType, object arg = null)
		{
			if (!AISystem.Instance.Agents.ContainsKey(AgentID))
			{
				return;
			}

			switch (eventType)
			{
				case AIEvent.AIEventTypes.MOVE:
				case AIEvent.AIEventTypes.DEATH:
				case AIEvent.AIEventTypes.DEATH_DAMAGE:
					if (_lastEvent == eventType)
					{
						return;
					}
					break;

				case AIEvent.AIEventTypes.IDLE:
					if (_lastEvent == AIEvent.AIEventTypes.ATTACK || _lastEvent == AIEvent.AIEventTypes.ATTACK_END)
					{
						AIEventManager.Instance.Post(new AIEvent(AISystem.Instance.Agents[AgentID], AIEvent.AIEventTypes.ATTACK_COMPLETE));
					}

					if (_lastEvent == eventType)
					{
						return;
					}
					break;

				case AIEvent.AIEventTypes.HEALTH_UPDATED:
					if (Data.MoveType == (int)AgentUtility.MoveType.Static)
					{
						return; //Static agents don't animate the damage bar, no need to annoy them
					}
					break;

				case AIEvent.AIEventTypes.SPAWN_SPECIAL:
					arg = Data.SpecialIdentifier;
					break;
			}

			_lastEvent = eventType;

			Attacking = (_lastEvent == AIEvent.AIEventTypes.ATTACK);

			if (arg == null)
			{
				arg = AgentID;
			}

			AIEventManager.Instance.Post(new AIEvent(AISystem.Instance.Agents[AgentID], eventType, arg));
		}

		/// <summary>
		/// In-place copy used by RevertTransformation. Data, CurrentGridSpeed and AttackType are
		/// not copied, so the caller sets them through ApplyData first.
		/// </summary>
		public void Copy(AIRegisters registers)
		{
			AgentID = registers.AgentID;
			AgentIndex = registers.AgentIndex;
			PreviousHordeAgentID = registers.PreviousHordeAgentID;
			KillAgentID = registers.KillAgentID;
			KillFrame = registers.KillFrame;
			SpawnTick = registers.SpawnTick;
			LastTick = registers.LastTick;
			Slot = registers.Slot;
			Result = registers.Result;
			Objective = registers.Objective;

			MultiTargetIDs.Clear();
			MultiTargetIDs.AddRange(registers.MultiTargetIDs);
			TargetID = registers.TargetID;
			LastTargetID = registers.LastTargetID;
			TargetDistance = registers.TargetDistance;
			ClosestID = registers.ClosestID;
			LastDamagerID = registers.LastDamagerID;

			Health = registers.Health;
			RegisteredHealth = registers.RegisteredHealth;
			Shield = registers.Shield;
			RegisteredShield = registers.RegisteredShield;

			PosX = registers.PosX;
			PosY = registers.PosY;
			MoveX = registers.MoveX;
			MoveY = registers.MoveY;
			KnockbackX = registers.KnockbackX;
			KnockbackY = registers.KnockbackY;
			OverlapX = registers.OverlapX;
			OverlapY = registers.OverlapY;
			StaticTargetX = registers.StaticTargetX;
			StaticTargetY = registers.StaticTargetY;
			RiverJumpY = registers.RiverJumpY;
			RiverSkipCount = registers.RiverSkipCount;

			OverlapIDs.Clear();
			OverlapIDs.AddRange(registers.OverlapIDs);

			DamageOverlapIDs.Clear();
			DamageOverlapIDs.AddRange(registers.DamageOverlapIDs);

			LinkedAgentIDs.Clear();
			LinkedAgentIDs.AddRange(registers.LinkedAgentIDs);

			LinkedParentAgentID = registers.LinkedParentAgentID;

			Decay = registers.Decay;
			Interrupt = registers.Interrupt;
			InterruptOverflow = registers.InterruptOverflow;
			StunCount = registers.StunCount;
			FreezeCount = registers.FreezeCount;
			ImmuneCount = registers.ImmuneCount;
			KnockbackCount = registers.KnockbackCount;
			BoostCount = registers.BoostCount;
			SlowCount = registers.SlowCount;
			TransformCount = registers.TransformCount;
			RechargeTime = registers.RechargeTime;
			LifetimeCount = registers.LifetimeCount;
			InstantLifetimeCount = registers.InstantLifetimeCount;
			StoneCount = registers.StoneCount;
			Charge = registers.Charge;
			Combo = registers.Combo;
			PC = registers.PC;
			Subroutine = registers.Subroutine;
			Timer = registers.Timer;
			AIState = registers.AIState;
			CommandLog = registers.CommandLog;
			AILog = registers.AILog;
			ProgramIndex = registers.ProgramIndex;
			AttackStartDelay = registers.AttackStartDelay;
			AttackEndDelay = registers.AttackEndDelay;
			AttackEndEventSwitch = registers.AttackEndEventSwitch;
			AttackFrame = registers.AttackFrame;
			Active = registers.Active;
			Ready = registers.Ready;
			Interactable = registers.Interactable;
			NewTargetFlag = registers.NewTargetFlag;
			Attacking = registers.Attacking;
			Destroy = registers.Destroy;
			Hidden = registers.Hidden;
			DestroyTick = registers.DestroyTick;
		}

		/// <summary>
		/// KD-tree coordinates from the local side's view, mirrored through AISystem.GetInverseX
		/// when the local priority is not LEFT.
		/// </summary>
		[JsonIgnore]
		public int KDPosX
		{
			get
			{
				if (AISystem.Instance.LocalPriority == (int)AISystem.Team.LEFT)
				{
					return this.PosX;
				}
				else
				{
					return AISystem.GetInverseX(this.PosX);
				}
			}
		}

		[JsonIgnore]
		public int KDPosY
		{
			get
			{
				if (AISystem.Instance.LocalPriority == (int)AISystem.Team.LEFT)
				{
					return this.PosY;
				}
				else
				{
					return AISystem.GetInverseY(this.PosY);
				}
			}
		}

		/// <summary>
		/// Readable tree key combining the data ID and the agent ID.
		/// </summary>
		[JsonIgnore]
		public string KDID
		{
			get
			{
				return Data.DataID + "(" + this.AgentID + ")";
			}
		}

		/// <summary>
		/// Position normalized to the agent's own team view, chosen by its slot rather than the
		/// local priority. NMoveX and NMoveY negate the move for the same mirrored teams.
		/// </summary>
		[JsonIgnore]
		public int NPosX
		{
			get
			{
				if (AISystem.SlotToTeam(this.Slot) == (int)AISystem.Team.LEFT)
				{
					return this.PosX;
				}
				else
				{
					return AISystem.GetInverseX(this.PosX);
				}
			}
		}

		[JsonIgnore]
		public int NPosY
		{
			get
			{
				if (AISystem.SlotToTeam(this.Slot) == (int)AISystem.Team.LEFT)
				{
					return PosY;
				}
				else
				{
					return AISystem.GetInverseY(PosY);
				}
			}
		}

		[JsonIgnore]
		public int NMoveX
		{
			get
			{
				if (AISystem.SlotToTeam(this.Slot) == (int)AISystem.Team.LEFT)
				{
					return this.MoveX;
				}
				else
				{
					return -this.MoveX;
				}
			}
		}

		[JsonIgnore]
		public int NMoveY
		{
			get
			{
				if (AISystem.SlotToTeam(this.Slot) == (int)AISystem.Team.LEFT)
				{
					return this.MoveY;
				}
				else
				{
					return -this.MoveY;
				}
			}
		}

		/// <summary>
		/// Empty when TargetID does not resolve to registers. ClosestDataID works the same way for
		/// ClosestID.
		/// </summary>
		[JsonIgnore]
		public string TargetDataID
		{
			get
			{
				AIRegisters r = AISystem.Instance.GetAgentRegFromID(this.TargetID);
				if (r != null)
				{
					return r.DataID;
				}
				else
				{
					return string.Empty;
				}
			}
		}

		[JsonIgnore]
		public string ClosestDataID
		{
			get
			{
				AIRegisters r = AISystem.Instance.GetAgentRegFromID(this.ClosestID);
				if (r != null)
				{
					return r.DataID;
				}
				else
				{
					return string.Empty;
				}
			}
		}

		/// <summary>
		/// Reads 0 when the target cannot be found. The position is given in the target's own
		/// normalized view.
		/// </summary>
		public int NTargetPosX
		{
			get
			{
				AIRegisters r = AISystem.Instance.GetAgentRegFromID(TargetID);
				if (r != null)
				{
					return r.NPosX;
				}
				else
				{
					return 0;
				}
			}
		}

		public int NTargetPosY
		{
			get
			{
				AIRegisters r = AISystem.Instance.GetAgentRegFromID(TargetID);
				if (r != null)
				{
					return r.NPosY;
				}
				else
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// Grid distance to the closest agent, or 0 when it cannot be found.
		/// </summary>
		[JsonIgnore]
		public int ClosestDistance
		{
			get
			{
				AIRegisters r = AISystem.Instance.GetAgentRegFromID(ClosestID);
				if (r != null)
				{
					return AISystem.Instance.AgentGridDistance(this, r);
				}
				else
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// Log line with normalized position (P), move (M), registered (R) and live (H) health,
		/// target (T) and target distance (D).
		/// </summary>
		[JsonIgnore]
		public string LogInfo
		{
			get
			{
				return KDID + " [P:" + NPosX + "," + NPosY + ",M:" + NMoveX + "," + NMoveY + ",R:" + RegisteredHealth + ",H:" + Health + ",T:" + TargetID + ",D:" + TargetDistance + "]";
			}
		}

		/// <summary>
		/// Builds a new instance, so the lists are filled into the fresh ones made by the
		/// constructor. Data goes through AgentData.Clone; RevertTransformation later passes that
		/// Data back to ApplyData.
		/// </summary>
		public static AIRegisters Clone(AIRegisters registers)
		{
			var newReg = new AIRegisters();
			newReg.AgentID = registers.AgentID;
			newReg.AgentIndex = registers.AgentIndex;
			newReg.PreviousHordeAgentID = registers.PreviousHordeAgentID;
			newReg.KillAgentID = registers.KillAgentID;
			newReg.KillFrame = registers.KillFrame;
			newReg.SpawnTick = registers.SpawnTick;
			newReg.LastTick = registers.LastTick;
			newReg.Slot = registers.Slot;
			newReg.Result = registers.Result;
			newReg.Objective = registers.Objective;
			
			newReg.MultiTargetIDs.Clear();
			newReg.MultiTargetIDs.AddRange(registers.MultiTargetIDs);
			newReg.TargetID = registers.TargetID;
			newReg.LastTargetID = registers.LastTargetID;
			newReg.TargetDistance = registers.TargetDistance;
			newReg.ClosestID = registers.ClosestID;
			newReg.LastDamagerID = registers.LastDamagerID;

			newReg.Health = registers.Health;
			newReg.RegisteredHealth = registers.RegisteredHealth;
			newReg.Shield = registers.Shield;
			newReg.RegisteredShield = registers.RegisteredShield;

			newReg.PosX = registers.PosX;
			newReg.PosY = registers.PosY;
			newReg.MoveX = registers.MoveX;
			newReg.MoveY = registers.MoveY;

			newReg.KnockbackX = registers.KnockbackX;
			newReg.KnockbackY = registers.KnockbackY;
			newReg.OverlapX = registers.OverlapX;
			newReg.OverlapY = registers.OverlapY;
			newReg.StaticTargetX = registers.StaticTargetX;
			newReg.StaticTargetY = registers.StaticTargetY;
			newReg.RiverJumpY = registers.RiverJumpY;
			newReg.RiverSkipCount = registers.RiverSkipCount;

			newReg.OverlapIDs.AddRange(registers.OverlapIDs);
			newReg.DamageOverlapIDs.AddRange(registers.DamageOverlapIDs);
			newReg.LinkedAgentIDs.AddRange(registers.LinkedAgentIDs);
			newReg.LinkedParentAgentID = registers.LinkedParentAgentID;
			newReg.Decay = registers.Decay;

			newReg.Interrupt = registers.Interrupt;
			newReg.InterruptOverflow = registers.InterruptOverflow;
			newReg.StunCount = registers.StunCount;
			newReg.FreezeCount = registers.FreezeCount;
			newReg.ImmuneCount = registers.ImmuneCount;
			newReg.KnockbackCount = registers.KnockbackCount;
			newReg.BoostCount = registers.BoostCount;
			newReg.TailwindCount = registers.TailwindCount;
			newReg.SlowCount = registers.SlowCount;
			newReg.TransformCount = registers.TransformCount;
			newReg.RechargeTime = registers.RechargeTime;
			newReg.TailwindTime = registers.TailwindTime;
			newReg.LifetimeCount = registers.LifetimeCount;
			newReg.InstantLifetimeCount = registers.InstantLifetimeCount;
			newReg.StoneCount = registers.StoneCount;
			newReg.Charge = registers.Charge;
			newReg.Combo = registers.Combo;
			newReg.PC = registers.PC;
			newReg.Subroutine = registers.Subroutine;
			newReg.Timer = registers.Timer;
			newReg.AIState = registers.AIState;
			newReg.CommandLog = registers.CommandLog;
			newReg.AILog = registers.AILog;
			newReg.ProgramIndex = registers.ProgramIndex;
			newReg.AttackStartDelay = registers.AttackStartDelay;
			newReg.AttackEndDelay = registers.AttackEndDelay;
			newReg.AttackEndEventSwitch = registers.AttackEndEventSwitch;
			newReg.AttackFrame = registers.AttackFrame;
			newReg.Active = registers.Active;
			newReg.Ready = registers.Ready;
			newReg.Interactable = registers.Interactable;
			newReg.NewTargetFlag = registers.NewTargetFlag;
			newReg.Attacking = registers.Attacking;
			newReg.FreezeFrame = registers.FreezeFrame;
			newReg.Destroy = registers.Destroy;
			newReg.Hidden = registers.Hidden;
			newReg.DestroyTick = registers.DestroyTick;

			newReg.Data = AgentData.Clone(registers.Data);

			return newReg;
		}

		/// <summary>
		/// Runs a target-selection command against the given registers.
		/// </summary>
		public static void Retarget(AIRegisters reg)
		{
			var cmd = new AICommand_Target();
			reg = cmd.Execute(reg);
		}

		/// <summary>
		/// Equal when lengths match and each pair of strings compares equal by ordinal value. A
		/// null array throws on the Length read.
		/// </summary>
		public static bool Compare(string[] arg0, string[] arg1)
		{
			if (arg0.Length != arg1.Length)
			{
				return false;
			}

			for (var i = 0; i < arg0.Length; i++)
			{
				if (arg0[i] != arg1[i])
				{
					return false;
				}
			}

			return true;
		}
	}
}
