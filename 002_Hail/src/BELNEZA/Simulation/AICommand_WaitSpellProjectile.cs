namespace BELNEZA.Simulation{
    /// <summary>
    /// Holds the program, one tick at a time, while a projectile this agent spawned linked to
    /// itself (REG_PROJECTILE) is still queued to spawn or still alive. Result is 1 once none is
    /// left.
    /// </summary>
    [AICommandsAttribute("WAIT_SPELL_PRJTL")]
    public class AICommand_WaitSpellProjectile: AICommandBase{
        public AICommand_WaitSpellProjectile(){
            Name = "WAIT_SPELL_PRJTL";
        }

        public override AIRegisters Execute (AIRegisters reg){
            AISystem ai = AISystem.Instance;
            bool waiting = false;
            foreach(var kv in ai.commandsDictionary){
                if(kv.Key < ai.TotalTicks) continue;
                foreach(var command in kv.Value){
                    if(command.AlreadyExecuted) continue;
                    var spawn = command as SpawnUnitsAISystemCommand;
                    var create = command as CreateAgentAISystemCommand;
                    waiting |= (spawn != null && spawn.Config.LinkAgents && spawn.Config.Parent == reg) || (create != null && create.Parent == reg);
                }
            }
            if(reg.LinkedAgentIDs != null){
                foreach(var id in reg.LinkedAgentIDs){
                    waiting |= ai.IsValidAgentID(id);
                }
            }

            reg.Result = waiting ? 0 : 1;
            if(waiting){
                reg.AddInterrupt();
                reg.PC--;
            }
            return reg;
        }
    }
}
