/*
 * Returns the upgrade XP for a level and rarity from level-keyed rows.
 */
namespace BELNEZA.Client.Gamedata
{
  public class CardUpgradeXpDataWrapper : BaseGameData<CardUpgradeXpData, int>
  {
    public CardUpgradeXpDataWrapper()
    {
    }

    /// <summary>
    /// Gives 0 both for a missing level row and for any rarity outside the four named ones. The
    /// cost and duplicate tables fall back to Common instead.
    /// </summary>
    public int GetXpReward(int level, GameplayCommon.RarityTypes rarity)
    {
      CardUpgradeXpData xpData = FindByPK(level);
      if (xpData == null)
      {
        return 0;
      }

      switch (rarity)
      {
        case GameplayCommon.RarityTypes.Common:
          return xpData.XpCommon;
        case GameplayCommon.RarityTypes.Rare:
          return xpData.XpRare;
        case GameplayCommon.RarityTypes.Epic:
          return xpData.XpEpic;
        case GameplayCommon.RarityTypes.Legendary:
          return xpData.XpLegendary;
        default:
          return 0;
      }
    }
  }
}
