/*
 * Answers card upgrade cost queries from level-keyed rows: the soft currency a rarity needs for a
 * level, and each rarity's max level. Max levels are computed on first request by scanning Items
 * for the first -1 cost per rarity, then kept in the properties. The int overloads map unknown
 * rarity numbers to Common before delegating.
 */
using System;

namespace BELNEZA.Client.Gamedata
{
  public class CardCostRequirementsDataWrapper : BaseGameData<CardCostRequirementsData, int>
  {
    public CardCostRequirementsDataWrapper()
    {
    }

    public int MaxLevelCommon { get; private set; }
    public int MaxLevelRare { get; private set; }
    public int MaxLevelEpic { get; private set; }
    public int MaxLevelLegendary { get; private set; }

    /// <summary>
    /// Returns 0 when the level has no row. Unrecognised rarities read the Common column.
    /// </summary>
    public int RequiredSoftCurrencyForLevel(int level, GameplayCommon.RarityTypes rarity)
    {
      CardCostRequirementsData data = FindByPK(level);
      if (data == null)
      {
        return 0;
      }

      switch (rarity)
      {
        case GameplayCommon.RarityTypes.Common:
          return data.RequiredCurrencyCommon;
        case GameplayCommon.RarityTypes.Rare:
          return data.RequiredCurrencyRare;
        case GameplayCommon.RarityTypes.Epic:
          return data.RequiredCurrencyEpic;
        case GameplayCommon.RarityTypes.Legendary:
          return data.RequiredCurrencyLegendary;
        default:
          return data.RequiredCurrencyCommon;
      }
    }

    public int MaxLevelForRarity(GameplayCommon.RarityTypes rarity)
    {
      // MaxLevelCommon being 0 stands for "not computed yet". A computed Common max of 0 therefore
      // makes the scan run again on the next call.
      if (MaxLevelCommon == 0)
      {
        SetMaxLevels();
      }

      switch (rarity)
      {
        case GameplayCommon.RarityTypes.Common:
          return MaxLevelCommon;
        case GameplayCommon.RarityTypes.Rare:
          return MaxLevelRare;
        case GameplayCommon.RarityTypes.Epic:
          return MaxLevelEpic;
        case GameplayCommon.RarityTypes.Legendary:
          return MaxLevelLegendary;
        default:
          return MaxLevelCommon;
      }
    }

    public int RequiredSoftCurrencyForLevel(int level, int rarity)
    {
      GameplayCommon.RarityTypes rarityType = GameplayCommon.RarityTypes.Common;
      // IsDefined guards the cast: for example rarity 99 is not a defined value, so the Common
      // column is used.
      if (System.Enum.IsDefined(typeof(GameplayCommon.RarityTypes), rarity))
      {
        rarityType = (GameplayCommon.RarityTypes)rarity;
      }

      return RequiredSoftCurrencyForLevel(level, rarityType);
    }

    public int MaxLevelForRarity(int rarity)
    {
      GameplayCommon.RarityTypes rarityType = GameplayCommon.RarityTypes.Common;
      if (System.Enum.IsDefined(typeof(GameplayCommon.RarityTypes), rarity))
      {
        rarityType = (GameplayCommon.RarityTypes)rarity;
      }

      return MaxLevelForRarity(rarityType);
    }

    /// <summary>
    /// 20 remains the max for any rarity whose column never holds -1.
    /// </summary>
    private void SetMaxLevels()
    {
      MaxLevelCommon = 20;
      MaxLevelRare = 20;
      MaxLevelEpic = 20;
      MaxLevelLegendary = 20;

      bool foundCommonMax = false;
      bool foundRareMax = false;
      bool foundEpicMax = false;
      bool foundLegendaryMax = false;
      for (int i = 0; i < Items.Count; ++i)
      {
        // Each rarity is checked on its own, so a row marking several rarities at once sets
        // each of them.
        if (Items[i].RequiredCurrencyCommon == -1 && !foundCommonMax)
        {
          // Uses list position, not the row's Level field. If Items[5] is the first row with -1
          // for Common, MaxLevelCommon becomes 4.
          MaxLevelCommon = i - 1;
          foundCommonMax = true;
        }
        if (Items[i].RequiredCurrencyRare == -1 && !foundRareMax)
        {
          MaxLevelRare = i - 1;
          foundRareMax = true;
        }
        if (Items[i].RequiredCurrencyEpic == -1 && !foundEpicMax)
        {
          MaxLevelEpic = i - 1;
          foundEpicMax = true;
        }
        if (Items[i].RequiredCurrencyLegendary == -1 && !foundLegendaryMax)
        {
          MaxLevelLegendary = i - 1;
          foundLegendaryMax = true;
        }
      }
    }
  }
}
