/*
 * Picks bot behaviour rows from the player's win count. One way goes through the first-time battle
 * table, the other uses the win count itself as the key.
 */
namespace BELNEZA.Client.Gamedata
{
  public class BotBehaviourWrapper : BaseGameData<BotBehaviourData, string>
  {
    public BotBehaviourWrapper()
    {

    }

    public BotBehaviourData GetCurrentFteBot()
    {
      int gamesPlayed = (int)ClientManager.Instance.UserStat.TotalWins;
      // Reads row wins + 1, so a player with 0 wins gets FTE battle 1. A missing row at either
      // step gives null.
      FTEBattleData fte = GamedataManager.Instance.Gamedata.FTEBattles.FindByPK(gamesPlayed + 1);
      if (fte == null)
      {
        return null;
      }

      BotBehaviourData data = FindByPK(fte.BotBehaviourId);
      if (data == null)
      {
        return null;
      }

      return data;
    }

    public BotBehaviourData GetCurrentBotByWins()
    {
      int gamesPlayed = (int)ClientManager.Instance.UserStat.TotalWins;

      BotBehaviourData data = FindByPK(gamesPlayed.ToString());
      if (data == null)
      {
        return null;
      }

      return data;
    }
  }
}
