/*
 * Lists the current guild's members by weekly donations. On each enable, when the 60-second
 * throttle allows it, the leaderboard is requested. The reply is sorted and numbered, and the
 * controller, acting as the scroll view's delegate, supplies the cells. The same one-second timer
 * as the guild tab sets _shouldCallServer every 60 seconds.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using BELNEZA.Client.Service;
using BELNEZA.Keystone.UI;
using BELNEZA.Client;
using UI;

namespace Hail.UI {
    public class GuildWeeklyLeaderboardController : UIMonoBehaviour, SimpleScrollView.ISimpleScrollViewDelegate {
        [SerializeField]
        private TMPro.TextMeshProUGUI _LeaderboardType;

        [SerializeField]
        private TimerWidgetController _Timer;

        [SerializeField]
        private SimpleScrollView _ScrollView;

        /// <summary>
        /// The response is kept because both the sort and SetCell look up donations through it.
        /// </summary>
        private GuildLeaderboardResponse _leaderboardRes;
        /// <summary>
        /// Starts empty, so CellCount returns 0 until the first reply arrives.
        /// </summary>
        private List<GuildLeaderboard> _leaderboardList = new List<GuildLeaderboard>();

        private float _callFrequencySeconds = 60;
        private WaitForSeconds _oneSecond = new WaitForSeconds(1);
        private bool _shouldCallServer = true;
        private float _lastCallTime;

        private void Awake()
        {
            // Set in Awake, before any enable, so the scroll view can read cells from the first
            // refresh.
            _ScrollView.Delegate = this;
        }

        void OnEnable()
        {
            StopCoroutine(TimerRoutine());
            StartCoroutine(TimerRoutine());

            if (Time.realtimeSinceStartup - _lastCallTime >= _callFrequencySeconds)
            {
                _shouldCallServer = true;
            }

            if (!_shouldCallServer)
            {
                return;
            }

            _shouldCallServer = false;
            _lastCallTime = Time.realtimeSinceStartup;

            string guildId = ClientManager.Instance.UserStat.GuildId;
            ClientManager.Instance.GuildService.GetGuildLeaderboard(guildId, delegate (ResponseError err, GuildLeaderboardResponse res) {
                if(err != null)
                {
                    // Restores the flag, so the next enable retries immediately.
                    _shouldCallServer = true;
                    return;
                }

                _leaderboardRes = res;
                _leaderboardList = res.Leaderboard;

                // Comparing B to A sorts in descending order: donations 10, 30, 20 become 30, 20,
                // 10 and receive positions 1, 2, 3. List.Sort is not stable, so members with equal
                // donations may come out in any order.
                _leaderboardList.Sort(
                    delegate(GuildLeaderboard leaderboardA, GuildLeaderboard leaderboardB)
                    {
                        int userWeeklyDonationsA = _leaderboardRes.GetWeeklyDonationsForUserRef(leaderboardA.RefId);
                        int userWeeklyDonationsB = _leaderboardRes.GetWeeklyDonationsForUserRef(leaderboardB.RefId);
        
                        return userWeeklyDonationsB.CompareTo(userWeeklyDonationsA);
                    }
                );

                for(int i=0; i<_leaderboardList.Count; i++)
                {
                    _leaderboardList[i].Position = i+1;
                }

                // Called only after sorting and numbering, so the view reads the final order.
                _ScrollView.SetDirty();
            });
        }

        void OnDisable()
        {
            StopCoroutine(TimerRoutine());
        }

        private IEnumerator TimerRoutine()
        {
            int secondsPassed = 0;
            while(true)
            {
                yield return _oneSecond;
                secondsPassed ++;
                if(secondsPassed % _callFrequencySeconds == 0)
                {
                    _shouldCallServer = true;
                }
            }
        }

        public int CellCount()
        {
            return _leaderboardList.Count;
        }

        /// <summary>
        /// The same cell prefab is used for every row.
        /// </summary>
        public string GetCellPath(int index)
        {
            return "Hail/2.0_MainHub/Guilds/GuildQuestCell";
        }

        /// <summary>
        /// Cells without a QuestLeaderboardCellController are left untouched. Donations come from
        /// the response lookup, not from the list entry.
        /// </summary>
        public void SetCell(int index, ScrollViewCell cell)
        {
            QuestLeaderboardCellController questCell = cell.GetComponent<QuestLeaderboardCellController>();
            if(questCell != null)
            {
                string guildUserRef = _leaderboardList[index].RefId;
                int weeklyDonations = _leaderboardRes.GetWeeklyDonationsForUserRef(guildUserRef);

                questCell.Init(_leaderboardList[index], "Donations", weeklyDonations);
            }
        }

        public Vector2 GetCellSize(int index)
        {
            return Vector2.zero;
        }
    }
}
