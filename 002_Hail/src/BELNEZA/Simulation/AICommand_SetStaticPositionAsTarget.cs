/*
 * Copies the current target's position into the static target. If TargetID no longer resolves to
 * an agent, the agent is instead given an interrupt of 1 and killed through ApplyKill(false).
 */
namespace BELNEZA.Simulation{
    [AICommandsAttribute("SET_STATIC_TARG")]
    public class AICommand_SetStaticPositionAsTarget: AICommandBase{
        public AICommand_SetStaticPositionAsTarget(){
            Name = "SET_STATIC_TARG";
        }

        public override AIRegisters Execute (AIRegisters reg){
            AIRegisters targetReg = AISystem.Instance.GetAgentRegFromID(reg.TargetID);
            if(targetReg!=null){
                reg.StaticTargetX = targetReg.PosX;
                reg.StaticTargetY = targetReg.PosY;
            }else{
                reg.AddInterrupt(1);
                reg.ApplyKill(false);
            }
            return reg;
        }
    }
}
