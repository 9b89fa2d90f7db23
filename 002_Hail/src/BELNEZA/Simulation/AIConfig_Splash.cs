/*
 * Holds a splash centre and its size, passed in as d.
 */
namespace BELNEZA.Simulation
{
  public class AIConfig_Splash
  {
    public int Size;
    public int X;
    public int Y;

    public AIConfig_Splash(int x, int y, int d)
    {
      this.X = x;
      this.Y = y;
      this.Size = d;
    }
  }
}
