/*
 * Plain agent settings: health percent and look coordinates, which default to -1.
 */
namespace BELNEZA.Simulation
{
  using Newtonsoft.Json;

  public class AIConfig_Agent
  {
    public int HealthPercent = 100;
    public int LookX = -1;
    public int LookY = -1;
  }
}
