/*
 * Tracks the current user quest and guild quest from server Quest objects, keeping a parallel set
 * of fields for each kind, chosen by the isGuildQuest flag. UpdateActiveQuest stores the quest's
 * log and expiry, keeps a snapshot of its first achievement as the "updated" quest, and makes the
 * first unclaimed achievement the active one. OnQuestClaimed later moves the active quest forward
 * using the stored log. Static helpers keep per-user quest progress in PlayerPrefs under a key
 * built from the user id and the quest id. Instance is assigned in Awake, so it is null until a
 * QuestManager component has awakened.
 */
using System;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.Services;
using UnityEngine;

namespace Hail
{
    /// <summary>
    /// Plain snapshot of one server achievement; CopyAchievement overwrites all five fields.
    /// </summary>
    public class UserQuest {
        public string ID;
        public bool Completed;
        public int Progress;
        public int Total;
        public bool Claimed;

        public BELNEZA.Client.Gamedata.AchievementData GetQuestsData()
        {
            // Looks up the quest's static definition in gamedata by ID.
            return GamedataManager.Instance.Gamedata.Achievements.FindByPK(this.ID);
        }

        public void CopyAchievement( Achievement achievement ) {
            ID = achievement.ID;
            Completed = achievement.Completed;
            Progress = achievement.Progress;
            Total = achievement.Total;
            Claimed = achievement.Claimed;
        }
    }

    /// <summary>
    /// Adds no members; it gives guild snapshots their own type.
    /// </summary>
    public class GuildQuest : UserQuest
    {

    }

    public class QuestManager : MonoBehaviour
    {
        private static QuestManager _instance;
        private UserQuest _activeQuest;
        private long _expireTime;
        private GuildQuest _activeGuildQuest;
        private long _guildQuestExpireTime;
        private UserQuest _updatedUserQuest;
        private GuildQuest _updatedGuildQuest;
        private BELNEZA.Client.Model.Quest _guildQuestLog;
        private BELNEZA.Client.Model.Quest _userQuestLog;

        public static QuestManager Instance {
            get { return _instance; }
        }

        private void Awake()
        {
            // The most recently awakened instance wins.
            _instance = this;
        }

        public void UpdateActiveQuest( BELNEZA.Client.Model.Quest quest, bool isGuildQuest = false) {
            // With no achievements, only the active quest and the expiry change; the updated
            // snapshot and the log keep their earlier values.
            if (quest.Achievements == null || quest.Achievements.Count <= 0) {
                if (isGuildQuest) {
                    _activeGuildQuest = null;
                    _guildQuestExpireTime = quest.ExpiresAt;
                } else {
                    _activeQuest = null;
                    _expireTime = quest.ExpiresAt;
                }
                return;
            }

            // The updated snapshot is always the first achievement, claimed or not, and is a fresh
            // object on each call.
            BELNEZA.Client.Model.Achievement a = quest.Achievements[0];
            if (isGuildQuest) {
                _updatedGuildQuest = new GuildQuest();
                _updatedGuildQuest.CopyAchievement(a);
                _guildQuestExpireTime = quest.ExpiresAt;
                _guildQuestLog = quest;
            } else {
                _updatedUserQuest = new UserQuest();
                _updatedUserQuest.CopyAchievement(a);
                _expireTime = quest.ExpiresAt;
                _userQuestLog = quest;
            }

            a = null;
            // The active quest becomes the first unclaimed achievement; if all are claimed, there
            // is no active quest.
            for (int i = 0; i < quest.Achievements.Count; i++) {
                if (!quest.Achievements[i].Claimed) {
                    a = quest.Achievements[i];
                    break;
                }
            }

            if (a == null) {
                if (isGuildQuest) {
                    _activeGuildQuest = null;
                } else {
                    _activeQuest = null;
                }
                return;
            }


            if (isGuildQuest) {
                // The existing object is reused and overwritten, so code holding a reference to it
                // sees the new values.
                if (_activeGuildQuest == null) {
                    _activeGuildQuest = new GuildQuest();
                }
                _activeGuildQuest.CopyAchievement(a);
            } else {
                if (_activeQuest == null) {
                    _activeQuest = new UserQuest();
                }
                _activeQuest.CopyAchievement(a);
            }
        }

        public UserQuest GetActiveQuest(bool guildQuest = false) {
            if (guildQuest) {
                return _activeGuildQuest;
            }
            return _activeQuest;
        }

        public UserQuest GetUpdatedQuest(bool guildQuest = false) {
            if (guildQuest) {
                return _updatedGuildQuest;
            }
            return _updatedUserQuest;
        }

        public long GetExpireTime(bool guildQuest = false) {
            if (guildQuest) {
                return _guildQuestExpireTime;
            }
            return _expireTime;
        }

        /// <summary>
        /// The stored log is not updated when a quest is claimed, so the claimed entry still reads
        /// as unclaimed and has to be skipped by ID. If no other unclaimed entry exists, the active
        /// quest is left as it was.
        /// </summary>
        public void OnQuestClaimed(string questId, bool guildQuest = false) {
            if (guildQuest) {
                // Nothing happens before UpdateActiveQuest has stored a log with achievements.
                if (_guildQuestLog == null || _guildQuestLog.Achievements == null) {
                    return;
                }
                for (int i = 0; i < _guildQuestLog.Achievements.Count; i++) {
                    if (!_guildQuestLog.Achievements[i].Claimed && !_guildQuestLog.Achievements[i].ID.Equals(questId))
                    {
                        if (_activeGuildQuest == null) {
                            _activeGuildQuest = new GuildQuest();
                        }
                        _activeGuildQuest.CopyAchievement(_guildQuestLog.Achievements[i]);
                        break;
                    }
                }
            } else {
                if (_userQuestLog == null || _userQuestLog.Achievements == null) {
                    return;
                }
                for (int i = 0; i < _userQuestLog.Achievements.Count; i++) {
                    if (!_userQuestLog.Achievements[i].Claimed && !_userQuestLog.Achievements[i].ID.Equals(questId))
                    {
                        if (_activeQuest == null) {
                            _activeQuest = new UserQuest();
                        }
                        _activeQuest.CopyAchievement(_userQuestLog.Achievements[i]);
                        break;
                    }
                }
            }
        }

        public static void RemoveQuestProgress(string questId) {
            string questKey = GetQuestPlayerPrefsKey(questId);

            // Deleting is skipped when no progress was saved for this user and quest.
            if (PlayerPrefs.HasKey(questKey)) {
                PlayerPrefs.DeleteKey(questKey);
            }
        }

        public static void SetQuestProgress(string questId, int progress)
        {
            string questKey = GetQuestPlayerPrefsKey(questId);
            PlayerPrefs.SetInt(questKey, progress);
        }

        public static int GetLastQuestProgress(string questId)
        {
            string questKey = GetQuestPlayerPrefsKey(questId);
            int progress = 0;

            if (PlayerPrefs.HasKey(questKey))
            {
                // When nothing was saved, 0 is returned and also written, so the key exists after
                // the first read.
                progress = PlayerPrefs.GetInt(questKey);
            } else {
                PlayerPrefs.SetInt(questKey, progress);
            }

            return progress;
        }

        private static string GetQuestPlayerPrefsKey(string questId)
        {
            // The key is the user id, an underscore and the quest id, e.g. user "u1" and quest
            // "q7" give "u1_q7". Without a user provider or user, the key is null.
            IUserProvider userProvider = ServiceLocator.Get<IUserProvider>();
            if (userProvider != null && userProvider.User != null)
            {
                return userProvider.User.Id + "_" + questId;
            }
            return null;
        }
    }

}
