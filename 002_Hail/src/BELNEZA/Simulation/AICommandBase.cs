/*
 * Base command that hands the registers back unchanged; subclasses override Execute and set Name,
 * which ToString reports.
 */
namespace BELNEZA.Simulation
{
  using System;

  // Default commands for AIRegisters
  [Serializable]
  public class AICommandBase
  {
    // Simply for logging
    protected string Name = "NOOP";

    public AICommandBase()
    {
    }

    public virtual AIRegisters Execute(AIRegisters reg)
    {
      return reg;
    }

    public override string ToString()
    {
      return this.Name;
    }
  }
}
