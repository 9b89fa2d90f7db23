/*
 * Answers card levelling queries from level-keyed rows of required duplicates. It covers
 * per-rarity requirements, lazily computed max levels, whether a card is at max level, and whether
 * held duplicates cover all remaining levels plus the overdraft limit. The max-level scan and the
 * int-overload rarity fallback work the same way as in the cost table.
 */
using System;

namespace BELNEZA.Client.Gamedata
{
  public class CardLevelRequirementsDataWrapper : BaseGameData<CardLevelRequirementsData, int>
  {
    public CardLevelRequirementsDataWrapper()
    {
    }

    public int MaxLevelCommon { get; private set; }
    public int MaxLevelRare { get; private set; }
    public int MaxLevelEpic { get; private set; }
    public int MaxLevelLegendary { get; private set; }

    /// <summary>
    /// Returns 0 for a missing level row, so IsMaxStack adds nothing for that level.
    /// </summary>
    public int RequiredDuplicatesForLevel(int level, GameplayCommon.RarityTypes rarity)
    {
      CardLevelRequirementsData data = FindByPK(level);
      if (data == null)
      {
        return 0;
      }

      switch (rarity)
      {
        case GameplayCommon.RarityTypes.Common:
          return data.RequiredDuplicatesCommon;
        case GameplayCommon.RarityTypes.Rare:
          return data.RequiredDuplicatesRare;
        case GameplayCommon.RarityTypes.Epic:
          return data.RequiredDuplicatesEpic;
        case GameplayCommon.RarityTypes.Legendary:
          return data.RequiredDuplicatesLegendary;
        default:
          return data.RequiredDuplicatesCommon;
      }
    }

    public int MaxLevelForRarity(GameplayCommon.RarityTypes rarity)
    {
      // MaxLevelCommon being 0 stands for "not computed yet"; SetMaxLevels then fills all four
      // values.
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

    public int RequiredDuplicatesForLevel(int level, int rarity)
    {
      GameplayCommon.RarityTypes rarityType = GameplayCommon.RarityTypes.Common;
      // Undefined rarity numbers fall back to Common instead of being cast.
      if (System.Enum.IsDefined(typeof(GameplayCommon.RarityTypes), rarity))
      {
        rarityType = (GameplayCommon.RarityTypes)rarity;
      }

      return RequiredDuplicatesForLevel(level, rarityType);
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
        // The first row with -1, at list position i, sets the max to i - 1: position 14 gives 13.
        // Rarities with no -1 keep 20.
        if (Items[i].RequiredDuplicatesCommon == -1 && !foundCommonMax)
        {
          MaxLevelCommon = i - 1;
          foundCommonMax = true;
        }
        if (Items[i].RequiredDuplicatesRare == -1 && !foundRareMax)
        {
          MaxLevelRare = i - 1;
          foundRareMax = true;
        }
        if (Items[i].RequiredDuplicatesEpic == -1 && !foundEpicMax)
        {
          MaxLevelEpic = i - 1;
          foundEpicMax = true;
        }
        if (Items[i].RequiredDuplicatesLegendary == -1 && !foundLegendaryMax)
        {
          MaxLevelLegendary = i - 1;
          foundLegendaryMax = true;
        }
      }
    }

    /// <summary>
    /// Sums the duplicates needed for each level above currentLevel up to the max, then adds the
    /// rarity's overdraft limit. It returns true when currentAmount reaches that total. Example:
    /// level 11, max 13, needs of 50 and 100, and overdraft 20 give a total of 170.
    /// </summary>
    public bool IsMaxStack(int currentLevel, int currentAmount, GameplayCommon.RarityTypes rarity)
    {
      int minToReachNextLevel = 0;
      // At or above max level the loop adds nothing, so only the overdraft limit is compared.
      for (int i = currentLevel + 1; i <= MaxLevelForRarity(rarity); i++)
      {
        minToReachNextLevel += RequiredDuplicatesForLevel(i, rarity);
      }

      int maxOverstock = GamedataManager.Instance.Gamedata.Constants.GetCardOverdraftLimitForRarity(rarity);
      minToReachNextLevel += maxOverstock;

      if (currentAmount >= minToReachNextLevel)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Calling MaxLevelForRarity also triggers the lazy max computation.
    /// </summary>
    public bool IsCardMaxLevel(int currentLevel, GameplayCommon.RarityTypes rarity)
    {
      int maxCardLevel = MaxLevelForRarity(rarity);

      if (currentLevel >= maxCardLevel)
      {
        return true;
      }

      return false;
    }
  }
}
