/*
 * Throws a projectile by queueing a spawner-objective spawn at a point
 * NOMINAL_PROJECTILE_GRID_DIST from the thrower toward its target, however far the target actually
 * is. The target's real position goes into StaticTargetX/Y, and a THROW event and AddInterrupt(2)
 * follow.
 */
using System.Collections.Generic;

namespace BELNEZA.Simulation{
    [AICommandsAttribute("REG_PROJECTILE")]
    public class AICommand_RegisterProjectile: AICommandBase{
        public AICommand_RegisterProjectile(){
            Name = "REG_PROJECTILE";
        }

        private const int NOMINAL_PROJECTILE_GRID_DIST = 2700;

        private List<AIRegisters> targets = new List<AIRegisters>();

        public override AIRegisters Execute (AIRegisters reg){
            AIRegisters target = AISystem.Instance.GetAgentRegFromID(reg.TargetID);
            // Without a target the static target is reset to 0,0 and nothing is spawned.
            if(target == null){
                reg.StaticTargetX = 0;
                reg.StaticTargetY = 0;
                return reg;
            }

            int negTargetX = target.PosX - reg.PosX;
            int negTargetY = target.PosY - reg.PosY;
            reg.MoveX = 0;
            reg.MoveY = 0;

            // Example: a target 5400 grid units away gives a scale of 2700/5400 = 0.5, so the
            // offset is halved and the spawn point sits 2700 units toward the target.
            FInt dist = FInt.Create(AIMath.GridDistance(negTargetX, negTargetY, 0, 0), true);

            FInt mult = FInt.Create(NOMINAL_PROJECTILE_GRID_DIST, true);

            // A target on the thrower's own position puts the spawn point on the thrower and
            // avoids dividing by zero.
            if(dist.RawValue == 0){
                negTargetX = reg.PosX;
                negTargetY = reg.PosY;
            }else{
                FInt divide = mult / dist;

                FInt multX = divide * FInt.Create((double)negTargetX);
                FInt multY = divide * FInt.Create((double)negTargetY);

                negTargetX = multX.IntValue + reg.PosX;
                negTargetY = multY.IntValue + reg.PosY;
            }

            //Client: set static position
            reg.StaticTargetX = target.PosX;
            reg.StaticTargetY = target.PosY;
            AIConfig_Spawn projectileConfig = new AIConfig_Spawn(reg, AIData.OBJECTIVE_SPAWNER, true);
            projectileConfig.SpawnLayout.Clear();
            projectileConfig.SpawnLayout.Add(new IntVector2(negTargetX, negTargetY));
            SpawnUnitsAISystemCommand command = new SpawnUnitsAISystemCommand(projectileConfig, AISystem.Instance, string.Format("{0}", reg.AgentID));
            AISystem.Instance.AddAISystemCommand(command);

            reg.SendEvent(AIEvent.AIEventTypes.THROW);
            reg.AddInterrupt(2);

            return reg;
        }
    }
}
