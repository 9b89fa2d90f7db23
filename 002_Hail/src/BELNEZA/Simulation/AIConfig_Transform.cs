/*
 * Transforms a queue of agent registers one per call, turning each into a level 1 agent built from
 * the unit model's stats for the set duration.
 */
namespace BELNEZA.Simulation
{
  using System;
  using System.Collections.Generic;
  using Newtonsoft.Json;

  // For meh data passing
  [Serializable]
  public class AIConfig_Transform
  {
    public string TransformCardID;
    public string TransformModelID;
    public int Duration;
    public int GridRange;

    public List<AIRegisters> TransformRegisters = new List<AIRegisters>();

    public AIConfig_Transform()
    {
    }

    // Go thru each unit, ensure that each validate
    public bool RunAndValidate(out AIRegisters current)
    {
      if (this.TransformRegisters.Count > 0)
      {
        current = this.TransformRegisters[0];
        AIUnitModel unitModel = AISystem.Instance.GameDataProvider.GetUnitModel(this.TransformModelID);
        AgentData agentData = AgentData.CreateAgent(this.TransformCardID, 1, unitModel.StatsJSON);
        this.TransformRegisters[0].ApplyTransformation(agentData, this.Duration);
        this.TransformRegisters.RemoveAt(0);
        return false;
      }

      current = null;
      return true;
    }
  }
}
