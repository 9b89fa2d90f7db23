/*
 * Copies the linked parent's static target into this agent's static target and leaves TargetID
 * empty. If the parent no longer resolves, the agent gets an interrupt of 1 and is killed through
 * ApplyKill(false).
 */
namespace BELNEZA.Simulation
{
    [AICommandsAttribute("TARG_LINKED_TARG", StatTypes.TARGET_TYPE)]
    public class AICommand_TargetLinkedTarget : AICommandBase
    {
        public AICommand_TargetLinkedTarget() {
            Name = "TARG_LINKED_TARG";
        }

        public override AIRegisters Execute(AIRegisters reg)
        {
            reg.TargetID = string.Empty;
            AIRegisters parentReg = AISystem.Instance.GetAgentRegFromID(reg.LinkedParentAgentID);
            if (parentReg != null)
            {
                reg.StaticTargetX = parentReg.StaticTargetX;
                reg.StaticTargetY = parentReg.StaticTargetY;
            }
            else
            {
                reg.AddInterrupt(1);
                reg.ApplyKill(false);
            }

            return reg;
        }
    }
}
