/*
 * Targets the linked parent. TargetID is cleared first, then set to the parent's ID, with the
 * static target at the parent's position, when the parent still resolves. Otherwise TargetID stays
 * empty and the static target is left as it was.
 */
namespace BELNEZA.Simulation{
    [AICommandsAttribute("TARG_LINKED", StatTypes.TARGET_TYPE)]
    public class AICommand_TargetLinkedParent: AICommandBase{

        public AICommand_TargetLinkedParent(){
            Name = "TARG_LINKED";
        }

        public override AIRegisters Execute (AIRegisters reg){
            reg.TargetID = string.Empty;
            AIRegisters parentReg = AISystem.Instance.GetAgentRegFromID(reg.LinkedParentAgentID);
            if(parentReg != null){
                reg.TargetID = parentReg.AgentID;
                reg.StaticTargetX = parentReg.PosX;
                reg.StaticTargetY = parentReg.PosY;
            }

            return reg;
        }
    }
}
