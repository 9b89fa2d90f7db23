using System.Collections.Generic;

namespace BELNEZA.Simulation{
    /// <summary>
    /// Holds the program, one tick at a time, while this agent's damage order is in flight: still
    /// queued (orders are registered by a command after the programs run) or registered and not
    /// yet landed. Result is 1 once it has landed.
    /// </summary>
    [AICommandsAttribute("WAIT_PRJTL")]
    public class AICommand_WaitProjectile: AICommandBase{
        public AICommand_WaitProjectile(){
            Name = "WAIT_PRJTL";
        }

        public override AIRegisters Execute (AIRegisters reg){
            AISystem ai = AISystem.Instance;
            bool inFlight = false;
            List<BaseAISystemCommand> queued;
            if(ai.commandsDictionary.TryGetValue(ai.TotalTicks, out queued)){
                foreach(var command in queued){
                    var damage = command as DamageAISystemCommand;
                    inFlight |= damage != null && !damage.AlreadyExecuted && damage._damageOrder.SourceID == reg.AgentID;
                }
            }
            AIDamageOrder order = ai.FindDamageOrder(reg.AgentID);
            inFlight |= order != null && !order.WasExecuted && !order.ForceRemove;

            reg.Result = inFlight ? 0 : 1;
            if(inFlight){
                reg.AddInterrupt();
                reg.PC--;
            }
            return reg;
        }
    }
}
