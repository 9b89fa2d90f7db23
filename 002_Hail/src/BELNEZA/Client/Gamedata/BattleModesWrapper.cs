/*
 * Looks up battle mode rows and returns the card level a mode sets for a rarity.
 */
using System;
using System.Linq;

namespace BELNEZA.Client.Gamedata
{
  public class BattleModesWrapper : BaseGameData<BattleModesData, DataBattleMode>
  {
    public BattleModesWrapper()
    {

    }

    public int GetCardLevelForBattleMode(int rarity, DataBattleMode mode)
    {
      BattleModesData data = FindByPK(mode);
      if (data == null)
      {
        return 1;
      }

      // Rarity 0 reads index 1. A missing row, a null list or an index past its end yields level
      // 1.
      int modeId = rarity + 1;
      if (data.CardLevelOverride == null || modeId >= data.CardLevelOverride.Count)
      {
        return 1;
      }

      return data.CardLevelOverride[modeId];
    }
  }
}
