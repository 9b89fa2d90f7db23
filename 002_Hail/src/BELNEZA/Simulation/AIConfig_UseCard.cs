/*
 * Carries a card play: the command's card ID and a target position; cooldown, LoadCard and Team
 * keep their defaults here.
 */
namespace BELNEZA.Simulation
{
  // For meh data passing
  public class AIConfig_UseCard
  {
    public string CardId = string.Empty;
    public float CooldownSeconds = 1000;
    public bool LoadCard = false;
    public int PosX;
    public int PosY;
    public int Team = 1;

    public AIConfig_UseCard(UseCardAISystemCommand command, int posX, int posY)
    {
      this.CardId = command.CardId;
      this.PosX = posX;
      this.PosY = posY;
    }
  }
}
