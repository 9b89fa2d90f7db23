/*
 * Turns an agent's registers into the list of commands its AI runs for its current program state.
 * BuildCommandList first makes sure the program library from the game data provider has been
 * parsed into the static caches. CreateProgramForState then joins every library program whose
 * state, special behavior and conditions match the agent, turning each text command into a command
 * object through GetCommandByID. When nothing matches, the hardcoded BuildModule_* builders build
 * a list from the agent's data fields, using BuildGroup_* helpers that each append a fixed
 * sequence whose jump targets are counted from the group's first command. The parsed caches are
 * static, filled on first use while empty, and shared by every agent.
 */
using BELNEZA.Keystone;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BELNEZA.Simulation
{
    public static class AIProgramHelper
    {

        private static Dictionary<string, int> bmh;
        
        /// <summary>
        /// Parsed command lists keyed by program. This also serves as the parsed flag, because
        /// ParseAllModules returns early once the dictionary holds any entry.
        /// </summary>
        private static Dictionary<AIProgramData, List<AIKeyValue>> _programLib = new Dictionary<AIProgramData, List<AIKeyValue>>();
        /// <summary>
        /// Condition wrappers exist only for programs that declared at least one parseable
        /// condition. A program missing here runs unconditionally in CreateProgramForState.
        /// </summary>
        private static Dictionary<AIProgramData, AIProgramConditionWrapper> _programConditions = new Dictionary<AIProgramData, AIProgramConditionWrapper>();
        private static Dictionary<AIProgramData, AIProgramConditionWrapper> _programConditionsOld = new Dictionary<AIProgramData, AIProgramConditionWrapper>();
        private static bool _parsed = false;

        public static bool UseLegacyProgram = false;

        /// <summary>
        /// Holds the parsed conditions of one program. Check uses AndConditions together with
        /// OrConditions, while CheckOld uses ConditionsOld combined by the And flag.
        /// </summary>
        public class AIProgramConditionWrapper
        {
            //true - and; false - or
            public bool And = false;
            public List<AIProgramCondition> AndConditions = new List<AIProgramCondition>();
            public List<AIProgramCondition> OrConditions = new List<AIProgramCondition>();
            public List<AIProgramCondition> ConditionsOld = new List<AIProgramCondition>();
            public AIProgramConditionWrapper(bool and)
            {
                And = and;
            }

            /// <summary>
            /// Passes when every AND condition holds and, if any OR conditions exist, at least one
            /// of them holds. Example: AND {Range&gt;0} and OR {Damage&gt;5, Range&gt;3}, with
            /// Damage 2 and Range 4, passes through the second OR condition. The command list is
            /// handed to each condition so that a 'count' lookup can measure it.
            /// </summary>
            public bool Check(AgentData data, List<AICommandBase> list)
            {
                for (int i = 0; i < AndConditions.Count; i++)
                {
                    if(!AndConditions[i].Check(data, list))
                        return false;
                }

                bool ret = (OrConditions.Count == 0); // no Or conditions means this part passes
                for (int i = 0; i < OrConditions.Count; i++)
                {
                    if (OrConditions[i].Check(data, list))
                    {
                        ret = true;
                        break;
                    }
                }

                return ret;
            }

            /// <summary>
            /// Combines ConditionsOld by the And flag. In AND mode the first failing condition
            /// returns false, and in OR mode the first passing one returns true. If the loop ends
            /// without an early return, the result is And itself. So an empty list gives true in
            /// AND mode and false in OR mode, and an OR list with no match gives false.
            /// </summary>
            public bool CheckOld(AgentData data, List<AICommandBase> list)
            {
                for (int i = 0; i < ConditionsOld.Count; i++)
                {
                    if (ConditionsOld[i].Check(data, list))
                    {
                        if (!And)
                            return true;//early escape on any
                    }
                    else
                    {
                        if (And)
                            return false;//early escape on not any
                    }
                }
                return And;
            }

        }

        /// <summary>
        /// One parsed comparison such as 'Damage&gt;=5': an attribute id, an operator string and
        /// the integer to compare against.
        /// </summary>
        public class AIProgramCondition
        {
            string _lookupID;
            int _value;
            string _comparer;

            public AIProgramCondition(string id, string comparer, int value)
            {
                _lookupID = id;
                _comparer = comparer;
                _value = value;
            }

            public bool Check(AgentData data, List<AICommandBase> list)
            {
                // The attribute is always read from the agent data first. The id 'count' then
                // replaces it with the length of the list passed in. In CreateProgramForState,
                // that is the number of commands gathered from programs already accepted.
                int attribute = AgentUtility.GetAgentAttributeByID(_lookupID, data);
                if (_lookupID == "count")
                    attribute = list.Count;

                // Any operator string not listed below, including an empty one, falls through to
                // equality. Example: attribute 4 against value 5 is true with '<=' and false with
                // '>'.
                switch (_comparer)
                {
                    case ">=":
                        return attribute >= _value;
                    case "<=":
                        return attribute <= _value;
                    case ">":
                        return attribute > _value;
                    case "<":
                        return attribute < _value;
                    case "!=":
                        return attribute != _value;
                    default:
                        return attribute == _value;
                }
            }

        }

        /// <summary>
        /// One 'KEY:VALUE' command entry from program data. Only one value is set: IntValue when
        /// the text after the colon parsed as an integer, otherwise StringValue, which names an
        /// agent attribute to resolve later.
        /// </summary>
        public class AIKeyValue
        {
            public string Key { get; private set; } //cmdname
            public string StringValue { get; private set; } //stringvalue if this is not a number
            public int IntValue { get; private set; }//intvalue parameter

            public AIKeyValue(string key, string value)
            {
                Key = key;
                StringValue = value;
                
            }

            public AIKeyValue(string key, int value)
            {
                Key = key;
                IntValue = value;
            }

            /// <summary>
            /// Returns true when the value must come from the agent, leaving value at 0 so the
            /// caller resolves StringValue itself. Otherwise it returns false with IntValue in
            /// value. Example: 'WAIT:3' gives false and 3, while 'INRANGE:Sight' gives true and 0.
            /// </summary>
            public bool ParseFromAgent(out int value)
            {
                value = 0;
                if (!string.IsNullOrEmpty(StringValue))
                    return true;
                value = IntValue;
                return false;
            }

        }

        /// <summary>
        /// Scans every type in every assembly loaded in the current AppDomain and maps each
        /// AICommandsAttribute by its Label. Dictionary.Add throws if two types carry the same
        /// label, and Assembly.GetTypes throws if an assembly's types cannot all be loaded. Either
        /// case aborts the whole scan.
        /// </summary>
        public static Dictionary<string, AICommandsAttribute> FindCommands()
        {
            var dict = new Dictionary<string, AICommandsAttribute>();
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var assembly in assemblies)
            {
                var types = assembly.GetTypes();
                foreach (Type type in types)
                {
                    var atts = Attribute.GetCustomAttribute(type, typeof(AICommandsAttribute));
                    if (atts != null)
                    {
                        AICommandsAttribute cmdAttribute = (AICommandsAttribute)atts;
                        dict.Add(cmdAttribute.Label, cmdAttribute);
                    }
                    
                }
                
            }
            return dict;
        }

        /// <summary>
        /// Called per agent state: parses the library if needed, then builds the data-driven
        /// program for reg.ProgramIndex. It falls back to the hardcoded module builders only when
        /// that program has no commands at all.
        /// </summary>
        public static List<AICommandBase> BuildCommandList(AIRegisters reg)
        {
            ParseAllModules();//parses all modules from the bundle

            var currentState = (AIAgent.ProgramStates)reg.ProgramIndex;
            var commands = CreateProgramForState(reg);

            // Any non-empty result from the library wins over the hardcoded builders, even one
            // built from a single matching program. A state outside the four cases below leaves
            // the list empty.
            if (commands.Count < 1)//legacy system
            {
                List<AICommandBase> commandsOld = new List<AICommandBase>();
                switch ((AIAgent.ProgramStates)reg.ProgramIndex)
                {
                    case AIAgent.ProgramStates.DEPLOY:
                        BuildModule_Deploy(reg, commandsOld);
                        break;
                    
                    case AIAgent.ProgramStates.SPAWN:
                        BuildModule_Spawn(reg, commandsOld);
                        break;

                    case AIAgent.ProgramStates.ACT:
                        BuildModule_Act(reg, commandsOld);
                        break;

                    case AIAgent.ProgramStates.DEATH:
                        BuildModule_Death(reg, commandsOld);
                        break;

                }
                commands = commandsOld;
            }

            return commands;
        }

        /// <summary>
        /// Debug helper that returns one 'index:   item' line per element, or 'null' for a null
        /// list.
        /// </summary>
        private static string PrintList<T>(List<T> arg0)
        {
            if (arg0 == null)
                return "null";
            string res = string.Empty;
            for (int i = 0; i < arg0.Count; i++)
            {
                res += i + ":   " + arg0[i].ToString() + "\n";
            }
            return res;
        }

        /// <summary>
        /// Deploy program: raise the deploy event, wait DeployTime, then switch to the spawn
        /// program. The wait comes before the program change, so the agent stays in deploy for that
        /// time.
        /// </summary>
        private static void BuildModule_Deploy(AIRegisters reg, List<AICommandBase> commands)
        {

            commands.Add(new AICommand_Event((int)AIAgent.Events.ONDEPLOY));
            //-wait deploy time
            commands.Add(new AICommand_WaitInSeconds((int)reg.Data.DeployTime, 33));
            //-change prog to spawn
            commands.Add(new AICommand_ChangeProg((int)AIAgent.ProgramStates.SPAWN));
        }

        /// <summary>
        /// Spawn program: raise the spawn event, add the optional spawn-on-spawn and spawn-damage
        /// groups, and set the agent interactable when it can push and has a lifetime. Switching to
        /// act is always the last command.
        /// </summary>
        private static void BuildModule_Spawn(AIRegisters reg, List<AICommandBase> commands)
        {

            commands.Add(new AICommand_Event((int)AIAgent.Events.ONSPAWN));

            //spawnOnSpawn
            if (reg.Data.SpawnOnSpawnUnitID.Count > 0)
            {
                BuildGroup_SpawnOnSpawn(reg, commands);
            }
            //inflictDamageOnSpawn
            if (CanCreateDamageOrder(reg.Data, AIAgent.ProgramStates.SPAWN))
            {
                BuildGroup_SpawnDamage(reg, commands);

            }

           //set obstacle
            if (reg.Data.CanPush == 1 && reg.Data.Lifetime != 0)
            {
                commands.Add(new AICommand_SetInteractable(1));
            }
            
            //change prog to act
            commands.Add(new AICommand_ChangeProg((int)AIAgent.ProgramStates.ACT));

        }

        /// <summary>
        /// Act program: appends groups in a fixed order of attack, movement, spell, spawn-on-act,
        /// then energy. Several groups jump to targets past their own end, so this order decides
        /// which commands those jumps land on. Keep it in mind when adding or moving groups.
        /// </summary>
        private static void BuildModule_Act(AIRegisters reg, List<AICommandBase> commands)
        {
            //if deal damage, add attack
            if (reg.Data.HitSpeed > 0)
            {
                BuildGroup_Attack(reg, commands);

                //die on attack
                if (reg.Data.DieOnAttack == 1)
                {
                    BuildGroup_DieOnAttack(reg, commands);
                }
                //idle
                if (reg.Data.MoveType == (int)Keystone.Enums.MoveType.STATIONARY)
                {
                    BuildGroup_AttackIdle(reg, commands);
                }
            }

            //if can move, add movement
            if (reg.Data.MoveType == (int)Keystone.Enums.MoveType.GROUND || reg.Data.MoveType == (int)Keystone.Enums.MoveType.FLYING)
            {
                // Exactly one movement style is picked. Example: ChargeTime 0 with StealthTime 2
                // gives stealth movement, and ChargeTime 3 with StealthTime 0 gives charge
                // movement. Both zero, or both positive, falls back to plain movement.
                if (reg.Data.ChargeTime == 0 && reg.Data.StealthTime > 0)
                {
                    BuildGroup_MoveStealth(reg, commands);
                }
                else if (reg.Data.ChargeTime > 0 && reg.Data.StealthTime == 0)
                {
                    BuildGroup_MoveCharge(reg, commands);
                }
                else
                {
                    BuildGroup_Move(reg, commands);
                }
            }

            //spell
            if (reg.Data.MoveType == (int)Keystone.Enums.MoveType.SPELL)
            {
                //do damage
                if (reg.Data.Damage > 0 && reg.Data.HitSpeed == 0)
                {
                    BuildGroup_SpellDamage(reg, commands);
                }
                //push obstacle
                if (reg.Data.CanPush == 1 && reg.Data.Lifetime == 0)
                {
                    BuildGroup_SpellPush(reg, commands);
                }
                //spell combat over
                if (reg.Data.Lifetime == 0)
                {
                    BuildGroup_SpellEnd(reg, commands);
                }
            }

            // Spawn-on-act is added for any agent with SpawnUnitID entries, whatever its move
            // type.
            if (reg.Data.SpawnUnitID.Count > 0)
            {
                BuildGroup_SpawnOnAct(reg, commands);
            }

            //generate gold
            if (reg.Data.EnergyGenerationTime > 0)
            {
                BuildGroup_GainEnergy(reg, commands);
            }

            //idle: if no other commands, just wait, idle for buildings
            if (commands.Count < 1)
            {
                if (reg.Data.Lifetime > 0)
                {
                    //idle
                    commands.Add(new AICommand_Label());
                }
                else//this shldnt happen because it should be dead by then
                {
                    commands.Add(new AICommand_ChangeProg((int)AIAgent.ProgramStates.DEATH));
                }
            }

        }

        /// <summary>
        /// Death program, in order: event, optional spawn-on-death, RemoveTime wait, optional death
        /// damage, deactivation, DestroyTime wait, destruction. Death damage comes after the
        /// RemoveTime wait, and destruction is always the final command. Each wait is added only
        /// when its time is positive.
        /// </summary>
        private static void BuildModule_Death(AIRegisters reg, List<AICommandBase> commands)
        {
            //on death event
            commands.Add(new AICommand_Event((int)AIAgent.Events.ONDEATH));

            //spawn on death
            if (reg.Data.SpawnOnDeathUnitID.Count > 0)
            {
                BuildGroup_SpawnOnDeath(reg, commands);
            }

            //wait removetime
            if (reg.Data.RemoveTime > 0)
            {
                commands.Add(new AICommand_WaitInSeconds((int)reg.Data.RemoveTime, 33));
            }

            //inflict damage (spawners)
            if (CanCreateDamageOrder(reg.Data, AIAgent.ProgramStates.DEATH))
            {
                BuildGroup_DeathDamage(reg, commands);
            }

            //Deactivate
            commands.Add(new AICommand_Deactivate());

            //wait destroytime
            if (reg.Data.DestroyTime > 0)
            {
                commands.Add(new AICommand_WaitInSeconds((int)reg.Data.DestroyTime, 33));
            }

            //Destroy
            commands.Add(new AICommand_Destroy());
        }

        //Behaviors:
        //Cmd_SpawnOnSpawn
        private static void BuildGroup_SpawnOnSpawn(AIRegisters reg, List<AICommandBase> commands)
        {
            // Uses the ON_SPAWN trigger; the death variant below differs only in using IF_DEAD.
            commands.Add(new AICommand_Spawn((int)AIAgent.SpawnTrigger.ON_SPAWN));
        }

        //Cmd_SpawnOnDeath
        private static void BuildGroup_SpawnOnDeath(AIRegisters reg, List<AICommandBase> commands)
        {
            commands.Add(new AICommand_Spawn((int)AIAgent.SpawnTrigger.IF_DEAD));
        }

        //Cmd_SpawnOnAct
        //label
        //label
        //checksub
        //gotoz label
        //spawn
        //setsub
        private static void BuildGroup_SpawnOnAct(AIRegisters reg, List<AICommandBase> commands)
        {
            int gotoAddr = 7;//testadjust
            
            // startIdx is the index this group begins at. Each jump in the group receives it
            // alongside a target counted from the group's first command, not from the start of the
            // whole list.
            int startIdx = commands.Count;
            
            commands.Add(new AICommand_Label());
            commands.Add(new AICommand_Label());

            // The subroutine check sits directly before the GotoZ that branches on it, ahead of
            // the spawn and the SpawnFrequency reset.
            commands.Add(new AICommand_CheckSubroutine());
            
            commands.Add(new AICommand_GotoZ(gotoAddr, startIdx));
            commands.Add(new AICommand_Spawn((int)AIAgent.SpawnTrigger.ON_ACT));
            commands.Add(new AICommand_SetSubroutine((int)reg.Data.SpawnFrequency, 33));
        }

        //gainEnergy
        //label
        //label
        //checktimer frequency
        //gotonz label
        //countTimer
        //goto label
        //gainEnergy
        //cleartimer
        private static void BuildGroup_GainEnergy(AIRegisters reg, List<AICommandBase> commands)
        {
            int gotoAddr = 9;//testadjust

            int startIdx = commands.Count;

            commands.Add(new AICommand_Label());
            commands.Add(new AICommand_Label());

            commands.Add(new AICommand_CheckTimer((int)reg.Data.EnergyGenerationTime, 33));

            // Counted from startIdx, the GotoNZ to 6 lands on GainEnergy, so that path gains
            // energy and then clears the timer. Falling through instead runs CountTimer, and the
            // Goto to 9 jumps past this group's last command.
            commands.Add(new AICommand_GotoNZ(6, startIdx));
            commands.Add(new AICommand_CountTimer());
            commands.Add(new AICommand_Goto(gotoAddr, startIdx));
            commands.Add(new AICommand_GainEnergy());
            commands.Add(new AICommand_ClearTimer());

        }

        private static void BuildGroup_TickHealth(AIRegisters reg, List<AICommandBase> commands)
        {
            
        }

        //spellDmg
        //targ
        //isinrange
        //gotoz label
        //regdmg
        //waitDuration
        //waitProjectile
        //event spell impact
        //wait End
        private static void BuildGroup_SpellDamage(AIRegisters reg, List<AICommandBase> commands)
        {
            int startIdx = commands.Count;
            
            commands.Add(new AICommand_Target());
            commands.Add(new AICommand_IsInRange((int)reg.Data.SplashDiameter));
            // Counted from startIdx, target 8 is the index just past this eight-command group.
            // Taking this branch skips the damage registration, both waits and the impact event
            // together.
            commands.Add(new AICommand_GotoZ(8, startIdx));
            commands.Add(new AICommand_RegisterDamage((int)Keystone.Enums.DamageRegisterType.DAMAGE));
            commands.Add(new AICommand_WaitInSeconds((int)reg.Data.SpellTime, 33));
            commands.Add(new AICommand_WaitProjectile());
            commands.Add(new AICommand_Event((int)AIAgent.Events.ONSPELLIMPACT));
            commands.Add(new AICommand_WaitInSeconds((int)reg.Data.SpellEndTime, 33));
        }

        //setObstacle
        //waitDuration
        //setObstacle
        private static void BuildGroup_SpellPush(AIRegisters reg, List<AICommandBase> commands)
        {
            // Interaction is switched on, held for CustomTime, then switched off, so the push
            // window lasts exactly that wait.
            commands.Add(new AICommand_SetInteractable(1));
            commands.Add(new AICommand_WaitInSeconds((int)reg.Data.CustomTime, 33));
            commands.Add(new AICommand_SetInteractable(0));
        }

        //kill
        //changeProgram death
        private static void BuildGroup_SpellEnd(AIRegisters reg, List<AICommandBase> commands)
        {
            // The agent is killed first and then moved to the death program.
            commands.Add(new AICommand_Kill());
            commands.Add(new AICommand_ChangeProg((int)AIAgent.ProgramStates.DEATH));
        }

        //specialDeath
        //event death
        //softEvent spawnlinked
        //deactivate
        //hide
        //wait customtime
        //getlink
        //spawn
        //wait destroytime
        //destroy
        private static void BuildGroup_SpecialBlobDeath(AIRegisters reg, List<AICommandBase> commands)
        {
            // Replaces the death program. After the death event and linked spawning, the agent is
            // deactivated and hidden, waits CustomTime, then collects its linked agents and runs a
            // modified spawn with the linked-spawner trigger. It then waits DestroyTime and is
            // destroyed. Unlike BuildModule_Death, both waits are added even when their time is
            // zero.
            int startIdx = commands.Count;
            
            commands.Add(new AICommand_Event((int)AIAgent.Events.ONDEATH));
            commands.Add(new AICommand_SpawnLinkedAgents((int)AIAgent.SpawnLinkTrigger.ON_DEATH));
            commands.Add(new AICommand_Deactivate());
            commands.Add(new AICommand_HideAgent());
            commands.Add(new AICommand_WaitInSeconds((int)reg.Data.CustomTime, 33));
            commands.Add(new AICommand_GetLinkedAgents());            
            commands.Add(new AICommand_SpawnModified((int)AIAgent.SpawnTrigger.LINKED_SPAWNER));
            
            commands.Add(new AICommand_WaitInSeconds((int)reg.Data.DestroyTime, 33));
            commands.Add(new AICommand_Destroy());

        }

        //targparent
        //GoToAct
        private static void BuildGroup_SpecialMiniBlobSpawn(AIRegisters reg, List<AICommandBase> commands)
        {
            int startIdx = commands.Count;
            
            // Spawn replacement that targets the linked parent before switching to act, with no
            // spawn-damage or interactable steps.
            commands.Add(new AICommand_Event((int)AIAgent.Events.ONSPAWN));
            commands.Add(new AICommand_TargetLinkedParent());
            commands.Add(new AICommand_ChangeProg((int)AIAgent.ProgramStates.ACT));
            
        }

        //getMove
        //addMove
        private static void BuildGroup_SpecialMiniBlobAct(AIRegisters reg, List<AICommandBase> commands)
        {
            int startIdx = commands.Count;

            // Act replacement made only of the move pair: GetMove followed by AddMove.
            commands.Add(new AICommand_GetMove());
            commands.Add(new AICommand_AddMove());
        }

        //target
        //event
        //isinrange
        //gotoz label
        //regdmg
        private static void BuildGroup_DeathDamage(AIRegisters reg, List<AICommandBase> commands)
        {
            int startIdx = commands.Count;
            
            // Counted from startIdx, GotoZ target 5 is just past this five-command group. Taking
            // it after the DeathDamageDiameter range check skips only the damage registration,
            // because the event has already fired.
            commands.Add(new AICommand_Target());
            commands.Add(new AICommand_Event((int)AIAgent.Events.ONDEATH_DAMAGE));
            commands.Add(new AICommand_IsInRange((int)reg.Data.DeathDamageDiameter));
            commands.Add(new AICommand_GotoZ(5, startIdx));
            commands.Add(new AICommand_RegisterDamage((int)Keystone.Enums.DamageRegisterType.DEATH_DAMAGE));
        }
        
        //target
        //event
        //isinrange
        //gotoz label
        //regdmg
        private static void BuildGroup_SpawnDamage(AIRegisters reg, List<AICommandBase> commands)
        {
            int startIdx = commands.Count;

            // Same shape as the death damage group, using SpawnDamageDiameter, the spawn damage
            // event and the spawn damage type.
            commands.Add(new AICommand_Target());
            commands.Add(new AICommand_Event((int)AIAgent.Events.ONSPAWN_DAMAGE));
            commands.Add(new AICommand_IsInRange((int)reg.Data.SpawnDamageDiameter));
            commands.Add(new AICommand_GotoZ(5, startIdx));
            commands.Add(new AICommand_RegisterDamage((int)Keystone.Enums.DamageRegisterType.SPAWN_DAMAGE));
        }

        private static void BuildGroup_Attack(AIRegisters reg, List<AICommandBase> commands)
        {
            // Both targets are counted from startIdx. This group has 13 commands, so idle (13) is
            // the first command of whatever group follows, and move (14) is the one after it.
            int idle = 13;
            int move = 14;

            int startIdx = commands.Count;
            
            commands.Add(new AICommand_Label());
            commands.Add(new AICommand_Target());
            commands.Add(new AICommand_IsInRange((int)reg.Data.Sight));
            // GotoNZ 6 skips ClearTarget and the jump to move, landing on the Range check. Falling
            // through instead clears the target and jumps to move.
            commands.Add(new AICommand_GotoNZ(6, startIdx));
            commands.Add(new AICommand_ClearTarget());
            commands.Add(new AICommand_Goto(move, startIdx));
            commands.Add(new AICommand_IsInRange((int)reg.Data.Range));
            // Out of Range also jumps to move. Otherwise damage is registered, and after
            // AttackDelay the GotoZ either jumps to idle or falls into AttackEnd, which then jumps
            // to idle too.
            commands.Add(new AICommand_GotoZ(move, startIdx));
            commands.Add(new AICommand_RegisterDamage((int)Keystone.Enums.DamageRegisterType.DAMAGE));
            commands.Add(new AICommand_AttackDelay());
            commands.Add(new AICommand_GotoZ(idle, startIdx));
            commands.Add(new AICommand_AttackEnd());
            commands.Add(new AICommand_Goto(idle, startIdx));
        }

        //label
        //label
        //kill
        //goto label
        private static void BuildGroup_DieOnAttack(AIRegisters reg, List<AICommandBase> commands)
        {
            // loop (4) equals this group's length. Counted from startIdx, the Goto after Kill
            // therefore lands on the first command of the next group.
            int loop = 4;
            int death = 5;

            int startIdx = commands.Count;
            
            commands.Add(new AICommand_Label());
            commands.Add(new AICommand_Label());

            commands.Add(new AICommand_Kill());

            commands.Add(new AICommand_Goto(loop, startIdx));

        }

        //goto label
        //label
        //event onidle
        private static void BuildGroup_AttackIdle(AIRegisters reg, List<AICommandBase> commands)
        {
            // addr (3) is just past this three-command group, so control that falls into the group
            // jumps straight over it. The label and ONIDLE event run only when reached by a jump.
            // Example: when this group directly follows the attack group, that group's move target
            // (14) lands on this label.
            int addr = 3;
            int startIdx = commands.Count;
            commands.Add(new AICommand_Goto(addr, startIdx));

            commands.Add(new AICommand_Label());
            commands.Add(new AICommand_Event((int)AIAgent.Events.ONIDLE));
        }

        //goto label
        //label
        //hastarget
        //gotonz label
        //getobjective
        //getmove
        //addMove
        //goto label
        private static void BuildGroup_Move(AIRegisters reg, List<AICommandBase> commands)
        {
            // gotoAddr is this group's start. As the first group, the opening slot is a plain
            // label. After earlier groups it becomes a jump to 8, which, counted from here, is
            // just past this eight-command group.
            int gotoAddr = commands.Count;
            int hasTarget = 8;//adjust
            int getObjective = 9;//adjust

            if (gotoAddr == 0)
            {
                commands.Add(new AICommand_Label());
            }
            else
            {
                commands.Add(new AICommand_Goto(hasTarget, gotoAddr));
            }

            commands.Add(new AICommand_Label());
            commands.Add(new AICommand_HasTarget());
            // GotoNZ 5 lands on GetMove and skips GetObjective. Falling through fetches the
            // objective first, so both paths run GetMove and AddMove before the Goto to 9.
            commands.Add(new AICommand_GotoNZ(5, gotoAddr));

            commands.Add(new AICommand_GetObjective());
            commands.Add(new AICommand_GetMove());
            commands.Add(new AICommand_AddMove());
            commands.Add(new AICommand_Goto(getObjective, gotoAddr));
        }

        //gotoz label-g
        //label
        //hastarget
        //gotonz
        //getobjective
        //getmove
        //addMove
        //getparam dmg
        //goto label-g
        //damagemove
        //getparam charge
        //goto label-g
        //getchargestate
        //goto label-g
        //checktimer chargetime
        //goto label-g
        //counttimer
        //goto label
        //setcharge
        //cleartimer
        //goto label-g
        private static void BuildGroup_MoveCharge(AIRegisters reg, List<AICommandBase> commands)
        {
            // Same opening as BuildGroup_Move. This group has 21 commands, so damageMoveAddr (21)
            // is just past it, counted from gotoAddr, and chargeMoveAddr (22) is one further.
            int gotoAddr = commands.Count;
            int damageMoveAddr = 21;//adjust
            int chargeMoveAddr = 22;//adjust
            
            if (gotoAddr == 0)
            {
                commands.Add(new AICommand_Label());
            }
            else
            {
                commands.Add(new AICommand_Goto(damageMoveAddr, gotoAddr));
            }
            
            
            commands.Add(new AICommand_Label());
            commands.Add(new AICommand_HasTarget());
            commands.Add(new AICommand_GotoNZ(5, gotoAddr));

            commands.Add(new AICommand_GetObjective());
            commands.Add(new AICommand_GetMove());
            commands.Add(new AICommand_AddMove());

            commands.Add(new AICommand_GetParameter(reg.Data.MoveDamage));

            // GotoZ 10 skips DamageMove at index 9 and lands on the ChargeTime parameter fetch.
            commands.Add(new AICommand_GotoZ(10, gotoAddr));

            commands.Add(new AICommand_DamageMove());

            commands.Add(new AICommand_GetParameter((int)reg.Data.ChargeTime));

            commands.Add(new AICommand_GotoZ(chargeMoveAddr, gotoAddr));

            commands.Add(new AICommand_GetChargeState());

            commands.Add(new AICommand_GotoNZ(chargeMoveAddr, gotoAddr));

            // From index 11 on, the GotoZ on the ChargeTime parameter and the GotoNZ on the charge
            // state both leave for chargeMoveAddr. Otherwise the GotoNZ to 18 reaches SetCharge
            // and ClearTimer, while falling through runs CountTimer. Every path ends with a jump
            // to chargeMoveAddr.
            commands.Add(new AICommand_CheckTimer((int)reg.Data.ChargeTime, 33));

            commands.Add(new AICommand_GotoNZ(18, gotoAddr));

            commands.Add(new AICommand_CountTimer());
            commands.Add(new AICommand_Goto(chargeMoveAddr, gotoAddr));

            commands.Add(new AICommand_SetCharge(1));
            commands.Add(new AICommand_ClearTimer());
            commands.Add(new AICommand_Goto(chargeMoveAddr, gotoAddr));

        }

        //stealth movement version
        private static void BuildGroup_MoveStealth(AIRegisters reg, List<AICommandBase> commands)
        {
            // Mirrors BuildGroup_MoveCharge, using StealthTime, the stealth state and SetStealth
            // in place of the charge commands. The jump targets are identical because the command
            // count and order match.
            int gotoAddr = commands.Count;
            int damageMoveAddr = 21;//adjust
            int chargeMoveAddr = 22;//adjust

            if (gotoAddr == 0)
            {
                commands.Add(new AICommand_Label());
            }
            else
            {
                commands.Add(new AICommand_Goto(damageMoveAddr, gotoAddr));
            }


            commands.Add(new AICommand_Label());
            commands.Add(new AICommand_HasTarget());
            commands.Add(new AICommand_GotoNZ(5, gotoAddr));

            commands.Add(new AICommand_GetObjective());
            commands.Add(new AICommand_GetMove());
            commands.Add(new AICommand_AddMove());

            commands.Add(new AICommand_GetParameter(reg.Data.MoveDamage));

            commands.Add(new AICommand_GotoZ(10, gotoAddr));

            commands.Add(new AICommand_DamageMove());

            commands.Add(new AICommand_GetParameter((int)reg.Data.StealthTime));

            commands.Add(new AICommand_GotoZ(chargeMoveAddr, gotoAddr));

            commands.Add(new AICommand_GetStealthState());

            commands.Add(new AICommand_GotoNZ(chargeMoveAddr, gotoAddr));

            commands.Add(new AICommand_CheckTimer((int)reg.Data.StealthTime, 33));

            commands.Add(new AICommand_GotoNZ(18, gotoAddr));

            commands.Add(new AICommand_CountTimer());
            commands.Add(new AICommand_Goto(chargeMoveAddr, gotoAddr));

            commands.Add(new AICommand_SetStealth(1));
            commands.Add(new AICommand_ClearTimer());
            commands.Add(new AICommand_Goto(chargeMoveAddr, gotoAddr));

        }

        //Checks
        private static bool CanCreateDamageOrder(AgentData data, AIAgent.ProgramStates state)
        {
            // Each state checks its own fields. It returns true when any damage, freeze,
            // knockback, slow or stun value for that state is positive, or when the transformation
            // schedule matches that state. Example: SpawnDamage 0 with StunDurationOnSpawn 1 still
            // builds the spawn damage group. Any other state returns false.
            if (state == AIAgent.ProgramStates.SPAWN)
            {
                if (data.SpawnDamage > 0 || data.FreezeDurationOnSpawn > 0 || data.SpawnKnockbackForce > 0 || data.SlowDurationOnSpawn > 0 || data.StunDurationOnSpawn > 0 || (data.TransformationSchedule == (int)AIAgent.Transformations.ON_SPAWN))
                {
                    return true;
                }
            }
            else if (state == AIAgent.ProgramStates.ACT)
            {
                if (data.Damage > 0 || data.FreezeDuration > 0 || data.KnockbackForce > 0 || data.SlowDuration > 0 || data.StunDuration > 0 || (data.TransformationSchedule == (int)AIAgent.Transformations.ON_ATTACK))
                {
                    return true;
                }
            }
            else if (state == AIAgent.ProgramStates.DEATH)
            {
                if (data.DeathDamage > 0 || data.FreezeDurationOnDeath > 0 || data.DeathKnockbackForce > 0 || data.SlowDurationOnDeath > 0 || data.StunDurationOnDeath > 0 || (data.TransformationSchedule == (int)AIAgent.Transformations.ON_DEATH))
                {
                    return true;
                }
            }

            return false;
        }

        private static void ParseAllModules()
        {
            // The library counts as parsed once it has any entry. If the provider returns no
            // programs, parsing repeats on every call.
            if (_programLib.Count > 0)
                return;

            List<AIProgramData> programs = AISystem.Instance.GameDataProvider.GetAIPrograms();
            for (int i = 0; i < programs.Count; i++)
            {
                AIProgramData prgData = programs[i];
               
                // Programs whose condition lists are empty, or yield nothing parseable, get no
                // wrapper and later count as always matching.
                AIProgramConditionWrapper wrapper = ParseConditionsWrapper(prgData.AndConditions, prgData.OrConditions);
                if (wrapper != null)
                    _programConditions.Add(prgData, wrapper);

                List<AIKeyValue> _commands = new List<AIKeyValue>();
                for (int j = 0; j < prgData.Commands.Count; j++)
                {
                    // Each command is 'KEY:VALUE', and entries with no colon or more than one are
                    // dropped. Only the key has newlines removed. Example: 'WAIT:3' becomes key
                    // WAIT with IntValue 3, while 'INRANGE:Sight' keeps 'Sight' as a string to
                    // resolve per agent.
                    string[] tmp = prgData.Commands[j].Split(':');
                    if (tmp.Length != 2)
                        continue;

                    int val = 0;
                    tmp[0] = tmp[0].Replace("\n", string.Empty);
                    if (int.TryParse(tmp[1], out val))
                    {
                        _commands.Add(new AIKeyValue(tmp[0], val));
                    }
                    else
                    {
                        _commands.Add(new AIKeyValue(tmp[0], tmp[1]));
                    }
                    
                }
                // Dictionary.Add throws if two programs in the provider's list compare as the same
                // key.
                _programLib.Add(prgData, _commands);
            }
        }

        /// <summary>
        /// Returns null when both lists are null or empty, or when no entry parses. Otherwise it
        /// returns one wrapper carrying both lists.
        /// </summary>
        private static AIProgramConditionWrapper ParseConditionsWrapper(List<string> andConditions, List<string> orConditions)
        {
            if (andConditions == null || (andConditions.Count < 1))
            {
                if(orConditions == null||(orConditions.Count<1))
                    return null; // no conditions
            }

            // The flag passed here does not matter, because Check ignores And.
            AIProgramConditionWrapper wrapper = new AIProgramConditionWrapper(false);
            //test for < > == !=stb (or and)
            for (int i = 0; andConditions != null && i < andConditions.Count; i++)
            {
                string[] splitConditions = null;
                string comparer = string.Empty;
                int value = 0;
                // Two-character operators are tested before '>' and '<'. So 'Range>=3' splits on
                // '>=' into 'Range' and '3', not into 'Range' and '=3', which would fail the
                // integer parse.
                if (andConditions[i].Contains("=="))
                {
                    comparer = "==";
                }
                else if (andConditions[i].Contains("!="))
                {
                    comparer = "!=";
                }
                else if (andConditions[i].Contains(">="))
                {
                    comparer = ">=";
                }
                else if (andConditions[i].Contains("<="))
                {
                    comparer = "<=";
                }
                else if (andConditions[i].Contains(">"))
                {
                    comparer = ">";
                }
                else if (andConditions[i].Contains("<"))
                {
                    comparer = "<";
                }

                splitConditions = andConditions[i].Split(new string[] { comparer }, StringSplitOptions.RemoveEmptyEntries);

                // An entry is kept only if it splits into exactly two parts with an integer right
                // side. Anything else, such as 'Damage>x', is dropped without error.
                if (splitConditions.Length == 2 && int.TryParse(splitConditions[1], out value))
                {
                    wrapper.AndConditions.Add(new AIProgramCondition(splitConditions[0], comparer, value));
                }
            }

            // OR entries are parsed exactly like the AND entries above.
            for (int i = 0; orConditions != null && i < orConditions.Count; i++)
            {
                string[] splitConditions = null;
                string comparer = string.Empty;
                int value = 0;
                if (orConditions[i].Contains("=="))
                {
                    comparer = "==";
                }
                else if (orConditions[i].Contains("!="))
                {
                    comparer = "!=";
                }
                else if (orConditions[i].Contains(">="))
                {
                    comparer = ">=";
                }
                else if (orConditions[i].Contains("<="))
                {
                    comparer = "<=";
                }
                else if (orConditions[i].Contains(">"))
                {
                    comparer = ">";
                }
                else if (orConditions[i].Contains("<"))
                {
                    comparer = "<";
                }

                splitConditions = orConditions[i].Split(new string[] { comparer }, StringSplitOptions.RemoveEmptyEntries);

                if (splitConditions.Length == 2 && int.TryParse(splitConditions[1], out value))
                {
                    wrapper.OrConditions.Add(new AIProgramCondition(splitConditions[0], comparer, value));
                }
            }

            if (wrapper.AndConditions.Count > 0 || wrapper.OrConditions.Count > 0)
                return wrapper;
            else
                return null;
                        
        }

        /// <summary>
        /// Builds a wrapper for CheckOld from one list combined by the given and flag. Returns null
        /// when the list is empty or no entry parses.
        /// </summary>
        private static AIProgramConditionWrapper ParseConditionWrapperOld(List<string> conditions, bool and)
        {
            if (conditions == null || (conditions.Count < 1))
                return null;

            AIProgramConditionWrapper wrapper = new AIProgramConditionWrapper(and);
            //test for < > == !=stb
            for (int i = 0; i < conditions.Count; i++)
            {
                string[] splitConditions = null;
                string comparer = string.Empty;
                int value = 0;
                if (conditions[i].Contains("=="))
                {
                    comparer = "==";
                }
                else if (conditions[i].Contains("!="))
                {
                    comparer = "!=";
                }
                else if (conditions[i].Contains(">="))
                {
                    comparer = ">=";
                }
                else if (conditions[i].Contains("<="))
                {
                    comparer = "<=";
                }
                else if (conditions[i].Contains(">"))
                {
                    comparer = ">";
                }
                else if (conditions[i].Contains("<"))
                {
                    comparer = "<";
                }

                splitConditions = conditions[i].Split(new string[] { comparer }, StringSplitOptions.RemoveEmptyEntries);

                if (splitConditions.Length == 2 && int.TryParse(splitConditions[1], out value))
                {
                    wrapper.ConditionsOld.Add(new AIProgramCondition(splitConditions[0], comparer, value));
                }
            }

            if (wrapper.ConditionsOld.Count > 0)
                return wrapper;
            else
                return null;

        }

        /// <summary>
        /// Concatenates, in the library's enumeration order, every program whose state is the
        /// current state and whose Special matches the agent's special behavior for spawn, act or
        /// death. A program also needs its conditions to pass. Programs for other states skip the
        /// Special check.
        /// </summary>
        private static List<AICommandBase> CreateProgramForState(AIRegisters reg)
        {
            List<AICommandBase> _tmp = new List<AICommandBase>();
            foreach (var prgData in _programLib.Keys)
            {
                if (prgData.State != reg.ProgramIndex)
                    continue;

                if (reg.ProgramIndex == (int)AIAgent.ProgramStates.SPAWN && (int)reg.Data.SpecialBehaviorSpawn !=  prgData.Special)
                        continue;

                if (reg.ProgramIndex == (int)AIAgent.ProgramStates.ACT && (int)reg.Data.SpecialBehaviorAct != prgData.Special)
                        continue;

                if (reg.ProgramIndex == (int)AIAgent.ProgramStates.DEATH && (int)reg.Data.SpecialBehaviorDeath != prgData.Special)
                        continue;

                if (_programConditions.ContainsKey(prgData))
                {
                    // Conditions see _tmp, so a 'count' condition measures the commands
                    // contributed by programs already accepted in this pass.
                    if(!_programConditions[prgData].Check(reg.Data, _tmp))
                        continue;
                }

                List<AICommandBase> _commandTmp = new List<AICommandBase>();

                for (int i = 0; i < _programLib[prgData].Count; i++)
                {
                    // With Bypass set, a program that would open the combined list has its first
                    // command replaced by a label. Further down the list, that command is kept.
                    if(i==0 && prgData.Bypass && _tmp.Count == 0)
                    {
                        _commandTmp.Add(new AICommand_Label());
                        continue;
                    }
                    int parameterValue = 0;
                    // String parameters are resolved against this agent's data, so the same
                    // program can yield different values per agent.
                    if (_programLib[prgData][i].ParseFromAgent(out parameterValue))
                    {
                        parameterValue = AgentUtility.GetAgentAttributeByID(_programLib[prgData][i].StringValue, reg.Data);
                    }

                    // _tmp.Count is the index where this program starts. It stays fixed for the
                    // whole program because commands go into _commandTmp and are appended only
                    // afterwards, so every jump in the program shares one base.
                    _commandTmp.Add(GetCommandByID(_programLib[prgData][i].Key, parameterValue, _tmp.Count));
                }

                _tmp.AddRange(_commandTmp);

            }
            return _tmp;
        }

        /// <summary>
        /// Maps a command key to a new command object, and unknown keys give AICommand_Error
        /// instead of throwing. Some keys ignore the parameter: INT always passes 1. WAIT,
        /// CHECK_TIMER and SET_SUB pair it with the same fixed 33 the hardcoded builders use.
        /// </summary>
        public static AICommandBase GetCommandByID(string label, int parameter, int commandsCount)
        {
            switch (label)
            {
                case ("GOTO"):
                    return new AICommand_Goto(parameter, commandsCount);
                case ("GOTO_Z"):
                    return new AICommand_GotoZ(parameter, commandsCount);
                case ("GOTONZ"):
                    return new AICommand_GotoNZ(parameter, commandsCount);
                case ("WAIT"):
                    return new AICommand_WaitInSeconds(parameter, 33);
                case ("WAIT_PRJTL"):
                    return new AICommand_WaitProjectile();
                case ("INT"):
                    return new AICommand_Interrupt(1);
                case ("LABL"):
                    return new AICommand_Label();
                case ("GETAISTATE"):
                    return new AICommand_GetAIState();
                case ("SETAISTATE"):
                    return new AICommand_SetAIState(parameter);
                case ("CHECK_TIMER"):
                    return new AICommand_CheckTimer(parameter, 33);
                case ("COUNT_TIMER"):
                    return new AICommand_CountTimer();
                case ("CLEAR_TIMER"):
                    return new AICommand_ClearTimer();
                case ("INRANGE"):
                    return new AICommand_IsInRange(parameter);
                case ("ISLT"):
                    return new AICommand_IsLT(parameter, string.Empty);
                case ("ISGT"):
                    return new AICommand_IsGT(parameter);
                case ("ISEQUAL"):
                    return new AICommand_IsEqual(parameter, string.Empty);
                case ("GETOBJSTATE"):
                    return new AICommand_GetObjState();
                case ("CHECK_SUB"):
                    return new AICommand_CheckSubroutine();
                case ("SET_SUB"):
                    return new AICommand_SetSubroutine(parameter, 33);
                case ("REG_DAMAGE"):
                    return new AICommand_RegisterDamage(parameter);
                case ("CHANGEPROG"):
                    return new AICommand_ChangeProg(parameter);
                case ("CHANGETARGPROG"):
                    return new AICommand_ChangeTargProg(parameter);
                case ("SETWAIT"):
                    return new AICommand_SetWait(parameter);
                case ("DEACTIVATE"):
                    return new AICommand_Deactivate();
                case ("DESTROY"):
                    return new AICommand_Destroy();
                case ("SPAWN"):
                    return new AICommand_Spawn(parameter);
                case ("CLEAR_TARG"):
                    return new AICommand_ClearTarget();
                case ("ATK_DELAY"):
                    return new AICommand_AttackDelay();
                case ("ATK_END"):
                    return new AICommand_AttackEnd();
                case ("SET_INTERACT"):
                    return new AICommand_SetInteractable(parameter);
                case ("KILL"):
                    return new AICommand_Kill();
                case ("TARG"):
                    return new AICommand_Target();
                case ("HAS_TARG"):
                    return new AICommand_HasTarget();
                case ("GETMOVE"):
                    return new AICommand_GetMove();
                case ("ADDMOVE"):
                    return new AICommand_AddMove();
                case ("GETOBJ"):
                    return new AICommand_GetObjective();
                case ("SET_CHARGE"):
                    return new AICommand_SetCharge(parameter);
                case ("WAIT_UNIT"):
                    return new AICommand_WaitOnOtherUnit();
                case ("GET_PARAM"):
                    return new AICommand_GetParameter(parameter);
                case ("EVENT"):
                    return new AICommand_Event(parameter);
                case ("GET_CHARGE"):
                    return new AICommand_GetChargeState();
                case ("GAIN_ENERGY"):
                    return new AICommand_GainEnergy();
                case ("MULTITARG"):
                    return new AICommand_Multitarget();
                case ("NOTEQUAL"):
                    return new AICommand_NotEqual(parameter);
                case ("REG_DISTANCE"):
                    return new AICommand_RegisterDistance();
                case ("DMG_MOVE"):
                    return new AICommand_DamageMove();
                case ("TARG_LINKED"):
                    return new AICommand_TargetLinkedParent();
                case ("SPAWN_LINKED"):
                    return new AICommand_SpawnLinkedAgents(parameter);
                case ("SPAWN_MOD"):
                    return new AICommand_SpawnModified(parameter);
                case ("GET_LINKED"):
                    return new AICommand_GetLinkedAgents();
                case ("HIDE_AGENT"):
                    return new AICommand_HideAgent();
                case ("GET_STEALTH"):
                    return new AICommand_GetStealthState();
                case ("SET_STEALTH"):
                    return new AICommand_SetStealth(parameter);
                case ("GETMOVE_ST"):
                    return new AICommand_GetMoveStraight();
                case ("IN_WORLD"):
                    return new AICommand_InWorld();
                case ("GETREGVAL"):
                    return new AICommand_GetRegister(parameter);
                case ("REG_PROJECTILE"):
                    return new AICommand_RegisterProjectile();
                case ("TARG_LINKED_TARG"):
                    return new AICommand_TargetLinkedTarget();
                case ("WAIT_SPELL_PRJTL"):
                    return new AICommand_WaitSpellProjectile();
                case ("SET_STATIC_ORIGIN"):
                    return new AICommand_SetStaticPositionAsOrigin();
                case ("SET_STATIC_TARG"):
                    return new AICommand_SetStaticPositionAsTarget();
                case ("GET_DIST_STATIC"):
                    return new AICommand_GetDistanceToStatic();
                case ("CLEAR_SPLASH_TARG"):
                    return new AICommand_ClearSplashTargets();
                case ("MAX_STATIC_DIST"):
                    return new AICommand_MaxDistancetStaticPosition(parameter);
                case ("SPAWN_IN_AREA"):
                    return new AICommand_SpawnInArea(parameter);
                case ("SPAWN_RAND_OP_CARD"):
                    return new AICommand_SpawnRandomOpponentCard();
                
                default:
                    return new AICommand_Error();
            }
        }

        /// <summary>
        /// Two commands count as equal when their ToString texts match exactly. A null argument
        /// throws.
        /// </summary>
        public static bool Compare(AICommandBase arg0, AICommandBase arg1)
        {
            return String.Equals(arg0.ToString(), arg1.ToString());
        }
    }
}
