/*
 * Shows the guild quest leaderboard in a scroll view, acting as that view's delegate. On enable it
 * reads the current guild quest and the user's guild id, restarts a one-second timer coroutine,
 * and asks the server for the quest leaderboard at most once per 60-second window. The response is
 * merged with the guild service's user guild leaderboard, which is fetched first if not yet held,
 * and the guilds missing from the quest list are appended with score 0. The merged list replaces
 * _questLeaderboards and the scroll view is marked dirty, after which CellCount and SetCell read
 * that list.
 */
namespace Hail.UI
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using BELNEZA.Client;
    using BELNEZA.Client.Service;
    using BELNEZA.Keystone.UI;
    using UnityEngine;

    public class QuestLeaderboardController : UIMonoBehaviour, SimpleScrollView.ISimpleScrollViewDelegate
	{
        [SerializeField] private SimpleScrollView _ScrollView;

        private string _questCountType;
        private List<GuildLeaderboard> _questLeaderboards = new List<GuildLeaderboard>();

        /// <summary>
        /// Length of the request window in seconds; both TimerRoutine and the elapsed-time check in
        /// OnEnable compare against it.
        /// </summary>
        private float _callFrequencySeconds = 60f;
        private WaitForSeconds _oneSecond = new WaitForSeconds(1f);
        /// <summary>
        /// Starts true so the first enable always requests; after that TimerRoutine, an enable a
        /// full window after the last request, or a failed request sets it back to true.
        /// </summary>
        private bool _shouldCallServer = true;
        /// <summary>
        /// Starts at 0, so the first enable more than 60 seconds after startup also passes the
        /// elapsed-time check.
        /// </summary>
        private float _lastCallTime;
        private Coroutine _timerRoutine;

        private void Awake()
        {
            _ScrollView.Delegate = this;
        }

        private void OnEnable()
        {
            // Observe Quest update
            var quest = QuestManager.Instance.GetUpdatedQuest(true) as GuildQuest;
            // Without a guild quest nothing is started or requested, and the previous list stays
            // as it was.
            if (quest == null)
            {
                return;
            }
            _questCountType = quest.GetQuestsData().Category;
            var guildId = ClientManager.Instance.UserStat.GuildId;
            // A user with no guild gets no timer and no request, so the list keeps its last
            // contents.
            if (string.IsNullOrEmpty(guildId))
            {
                return;
            }

            // Start timer to avoid spamming the leaderboard call
            if (_timerRoutine != null)
            {
                StopCoroutine(_timerRoutine);
            }
            // The coroutine is restarted on each enable, so its 60-second count starts from this
            // enable and not from the last request.
            _timerRoutine = StartCoroutine(TimerRoutine());

            // Load the leaderboard and numbers for the adjacent guilds
            if (Time.realtimeSinceStartup - _lastCallTime >= _callFrequencySeconds)
            {
                _shouldCallServer = true;
            }

            if (!_shouldCallServer)
            {
                return;
            }
            // The flag is cleared and the time stamped before the request goes out, so another
            // enable inside the window does not send a second request.
            _shouldCallServer = false;
            _lastCallTime = Time.realtimeSinceStartup;
            ClientManager.Instance.GuildService.GetGuildQuestLeaderboard(guildId, quest.ID, (err, res) =>
            {
                // On error the previous list stays on screen and the next enable asks again.
                if (err != null)
                {
                    _shouldCallServer = true;
                    return;
                }

                Action<List<GuildLeaderboard>> setLeaderboardAction = (leaderboard) =>
                {
                    _questLeaderboards = leaderboard;
                    _ScrollView.SetDirty();
                };

                // Builds the list to show: the quest entries in server order, then each
                // user-leaderboard guild not already in them.
                Action appendUserGuildLeaderboardAction = () =>
                {
                    if (ClientManager.Instance.GuildService.UserGuildLeaderboard == null)
                    {
                        setLeaderboardAction(res.Leaderboard);
                    }
                    else
                    {
                        var map = new Dictionary<string, GuildLeaderboard>();
                        var list = new List<GuildLeaderboard>();
                        for (int i = 0; i < res.Leaderboard.Count; i++)
                        {
                            list.Add(res.Leaderboard[i]);
                            // The map exists only to skip guilds already on the quest list; Ids
                            // must be unique here, since Dictionary.Add throws on a repeat.
                            map.Add(res.Leaderboard[i].Id, res.Leaderboard[i]);
                        }
                        var userLeaderboard = ClientManager.Instance.GuildService.UserGuildLeaderboard.Leaderboard;
                        for (int i = 0; i < userLeaderboard.Count; i++)
                        {
                            if (map.ContainsKey(userLeaderboard[i].Id))
                            {
                                continue;
                            }
                            var newGL = new GuildLeaderboard();
                            newGL.Id = userLeaderboard[i].Id;
                            newGL.Level = userLeaderboard[i].Level;
                            newGL.Trophies = userLeaderboard[i].Trophies;
                            newGL._guildStatus = userLeaderboard[i]._guildStatus;
                            // Appended guilds are numbered after the quest entries; with 10 quest
                            // entries the first added guild gets Position 11, the next 12.
                            newGL.Position = list.Count + 1;
                            // Appended guilds have no quest progress in this response, so they
                            // show a score of 0.
                            newGL.Score = 0;
                            list.Add(newGL);
                        }
                        setLeaderboardAction(list);
                    }
                };

                // Get the user guild leaderboard to adjacent leaderboard
                if (ClientManager.Instance.GuildService.UserGuildLeaderboard == null)
                {
                    // The callback ignores getErr and re-reads UserGuildLeaderboard inside the
                    // action, so if it is still null the quest list is shown alone.
                    ClientManager.Instance.GuildService.GetGuildLeaderboard(guildId, delegate (ResponseError getErr, GuildLeaderboardResponse getRes)
                    {
                        appendUserGuildLeaderboardAction();
                    });
                }
                else
                {
                    appendUserGuildLeaderboardAction();
                }
            });
        }

        /// <summary>
        /// Only the timer stops here; _shouldCallServer and _lastCallTime keep their values for the
        /// next enable.
        /// </summary>
        private void OnDisable()
        {
            if (_timerRoutine != null)
            {
                StopCoroutine(_timerRoutine);
                _timerRoutine = null;
            }
        }

        private IEnumerator TimerRoutine()
        {
            var secondsPassed = 0;
            while (true)
            {
                yield return _oneSecond;
                secondsPassed += 1;
                // secondsPassed is an int compared against the float 60, so the flag is set at 60,
                // 120, 180 seconds after the enable.
                if (secondsPassed % _callFrequencySeconds == 0f)
                {
                    _shouldCallServer = true;
                }
            }
        }

        public int CellCount()
        {
            return _questLeaderboards.Count;
        }
        public string GetCellPath(int index)
        {
            // Every row uses the same cell prefab, whatever the index.
            return "Hail/2.0_MainHub/Guilds/GuildQuestCell";
        }
        /// <summary>
        /// Sets the data for the scroll view cell
        /// </summary>
        public void SetCell(int index, ScrollViewCell cell)
        {
            var controller = cell.GetComponent<QuestLeaderboardCellController>();
            if (controller != null)
            {
                // The score is passed next to the entry, so appended guilds show the 0 set during
                // the merge.
                controller.Init(_questLeaderboards[index], _questCountType, _questLeaderboards[index].Score);
            }
        }
        public Vector2 GetCellSize(int index)
        {
            return Vector2.zero;
        }
	}

}
