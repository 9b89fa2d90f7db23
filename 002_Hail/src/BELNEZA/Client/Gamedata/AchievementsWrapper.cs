/*
 * Holds achievement definitions keyed by string id and builds the lists shown to the player.
 * GetDisplayAchievements merges the non-repeating definitions with the player's records.
 * GetDisplayDailyQuests filters a quest's own achievements. Both skip claimed entries and entries
 * whose prerequisite lacks a completed record.
 */
using System;
using System.Collections.Generic;
using BELNEZA.Client.Model;

namespace BELNEZA.Client.Gamedata
{
  public class AchievementsWrapper : BaseGameData<AchievementData, string>
  {
    public AchievementsWrapper()
    {
    }

    #region Gamedata functions
    /// <summary>
    /// Keeps table order and leaves out any definition with a reset frequency.
    /// </summary>
    public List<AchievementData> GetAchievements()
    {
      List<AchievementData> achievementIds = new List<AchievementData>();

      for (int i = 0; i < Items.Count; i++)
      {
        if (Items[i].ResetFreq == null)
        {
          achievementIds.Add(Items[i]);
        }
      }
      return achievementIds;
    }

    public List<Achievement> GetDisplayAchievements(List<Achievement> achievements)
    {
      List<Achievement> displayAchievements = new List<Achievement>();

      foreach (var aData in GamedataManager.Instance.Gamedata.Achievements.GetAchievements())
      {
        // The player's record for this definition, or null when none exists yet.
        Achievement achievement = achievements.Find((Achievement achievementCurrent) => { return aData.Id.Equals(achievementCurrent.ID); });

        // Unless ShowAllQuests is set, a definition with a prerequisite is skipped until the
        // records hold a completed entry for that prerequisite.
        if (!Setup.ShowAllQuests && aData.Prereq != null && !achievements.Exists(achievementCurrent => { return aData.Prereq.Equals(achievementCurrent.ID) && achievementCurrent.Completed; }))
        {
          continue;
        }

        if (achievement != null)
        {
          if (achievement.Claimed)
          {
            continue;
          }
          if (achievement.Completed)
          {
            // Completed records have Progress forced to Total, which changes the object in the
            // caller's list.
            achievement.Progress = achievement.Total;
          }
        }
        else
        {
          // With no record, a fresh unstarted entry at progress 0 of 1 is shown.
          achievement = new Achievement();
          achievement.ID = aData.Id;
          achievement.Completed = false;
          achievement.Claimed = false;
          achievement.Progress = 0;
          achievement.Total = 1;
        }

        displayAchievements.Add(achievement);
      }

      return displayAchievements;
    }

    public List<Achievement> GetDisplayDailyQuests(Quest quest, List<Achievement> achievements)
    {
      List<Achievement> displayDailyQuest = new List<Achievement>();

      for (int i = 0; i < quest.Achievements.Count; i++)
      {
        // Setup.ShowAllQuests is not consulted here.
        if (quest.Achievements[i].GetAchievementData().Prereq != null && !achievements.Exists(achievementCurrent => { return quest.Achievements[i].GetAchievementData().Prereq.Equals(achievementCurrent.ID) && achievementCurrent.Completed; }))
        {
          continue;
        }

        if (quest.Achievements[i].Claimed)
        {
          continue;
        }

        displayDailyQuest.Add(quest.Achievements[i]);
      }

      return displayDailyQuest;
    }
    #endregion
  }
}
