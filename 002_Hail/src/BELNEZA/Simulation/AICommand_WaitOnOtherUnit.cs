namespace BELNEZA.Simulation{
    /// <summary>
    /// Holds the program, one tick at a time, while the unit in TargetID is still active. Result
    /// is 1 once it is gone.
    /// </summary>
    [AICommandsAttribute("WAIT_UNIT")]
    public class AICommand_WaitOnOtherUnit: AICommandBase{
        public AICommand_WaitOnOtherUnit(){
            Name = "WAIT_UNIT";
        }

        public override AIRegisters Execute (AIRegisters reg){
            bool waiting = reg.TargetID != reg.AgentID && AISystem.Instance.IsValidAgentID(reg.TargetID);
            reg.Result = waiting ? 0 : 1;
            if(waiting){
                reg.AddInterrupt();
                reg.PC--;
            }
            return reg;
        }
    }
}
