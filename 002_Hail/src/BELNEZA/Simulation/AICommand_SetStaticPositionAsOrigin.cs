/*
 * Points the static target at the agent's configured spawn position, SpawnX and SpawnY from its
 * data.
 */
namespace BELNEZA.Simulation{
    [AICommandsAttribute("SET_STATIC_ORIGIN")]
    public class AICommand_SetStaticPositionAsOrigin: AICommandBase{
        public AICommand_SetStaticPositionAsOrigin(){
            Name = "SET_STATIC_ORIGIN";
        }

        public override AIRegisters Execute (AIRegisters reg){
            reg.StaticTargetX = reg.Data.SpawnX;
            reg.StaticTargetY = reg.Data.SpawnY;
            return reg;
        }
    }
}
