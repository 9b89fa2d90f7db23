/*
 * Popup with News and Inbox tabs. Awake makes it the tab view's delegate and listener and gives
 * both tabs the top bar and a read-view callback. OnEnable asks the server for gifts and news and
 * broadcasts an update event on success. Selecting a tab button selects that tab, and a tab change
 * resets the header text. Static helpers compare the newest news timestamp with a per-user
 * last-login time kept in PlayerPrefs. AutoOpenLatestNewsPost opens the popup directly on the
 * newest post.
 */
using System;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using System.Collections.Generic;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using BELNEZA.Client.Service;
using BELNEZA.Client.Gamedata;
using BELNEZA.Events;
using BELNEZA.Keystone.Services;

namespace Hail.UI
{
    public class MessagingPopupController : WindowController, ITabViewDelegate, ITabViewListener, IButtonBaseToggleGroupDelegate
    {
        /// <summary>
        /// The numbers are tab indices and are cast to and from _TabView.CurrentTab and
        /// _DefaultTab.
        /// </summary>
        public enum Tabs {
            News    = 0,
            Inbox   = 1
        }

        [SerializeField]
        private PopupTopBarContainer _TopBarContainer;

        [SerializeField]
        private TextMeshProUGUI _HeaderText;
        
        [SerializeField]
        private TabView                     _TabView;
        
        [SerializeField]
        private NewsFeedController          _NewsTab;

        [SerializeField]
        private MailboxController           _MailboxTab;
        
        [SerializeField]
        private ButtonBaseToggleGroup       _TabButtons;

        [SerializeField]
        private Tabs                        _DefaultTab;

        private Action                      _onClosePopup;

        /// <summary>
        /// Appended after the user ID to form a separate last-login key for each user.
        /// </summary>
        public const string PLAYER_PREFS_USER_LAST_LOGIN_KEY = "PLAYER_PREFS_USER_LAST_LOGIN_KEY";

        protected override void Awake()
        {
            _TabView.TabViewDelegate = this;
            _TabView.AddListener(this);
            _NewsTab.Init(_TopBarContainer, OnReadViewOpen);
            _MailboxTab.Init(_TopBarContainer, OnReadViewOpen);
        }

        private void Init(Action onClose) {
            _onClosePopup = onClose;
        }

        /// <summary>
        /// The tab buttons are hidden while a read view is open. When it closes, the header is
        /// restored from the current tab.
        /// </summary>
        void OnReadViewOpen(bool open) {
            if(_TabButtons != null) {
                _TabButtons.gameObject.SetActive(!open);
                if(!open) {
                    Tabs selected = (Tabs)_TabView.CurrentTab;
                    SetHeaderText(selected);
                }
            }
        }

        protected override void OnWindowIntroComplete()
        {
            base.OnWindowIntroComplete();
            
            GameEventsManager.Instance.BroadcastMessage("ON_MESSAGING_POPUP_INTRO_COMPLETE");
        }
        
        private void OnEnable()
        {
            // Runs each time the popup becomes active, so every opening fetches the messages
            // again.
            GetMessages();
        }

        public void GetMessages()
        {
            if(ClientManager.Instance == null) {
                return;
            }

            WindowsManager.ShowLoading(LoadingViewType.UI);
            ClientManager.Instance.GiftService.GetGiftsAndNews((err, result) =>{
                // The loading view is hidden before the error check, so a failure does not leave
                // it showing.
                WindowsManager.HideLoading(LoadingViewType.UI);
                if(err != null) {
                    Debug.LogError("Error getting gifts and news");
                    return;
                }

                GameEventsManager.Instance.BroadcastMessage("ON_MESSAGING_UPDATE");
            });
        }

        private void OpenOnLatestNewsView() {
            if(_NewsTab != null) {
                var postToOpen = GetMostRecentNews();
                _NewsTab.ShowNewsView(postToOpen);
            }
        }

        private void SetHeaderText(Tabs tabSelected)
        {
            if(_HeaderText != null) {
                // Any tab other than News, including an out-of-range index, gets the Inbox title.
                if(tabSelected == Tabs.News) {
                    _HeaderText.text = LocalizationProvider.Localize("ID_GLOBAL_NEWS_TITLE");
                }
                else {
                    _HeaderText.text = LocalizationProvider.Localize("ID_GLOBAL_INBOX_TITLE");
                }
            }
        }

        public override void Close() {
            if (_onClosePopup != null) {
                _onClosePopup();
            }
            
            base.Close();
        }
        
        public void OnClickDailyLogin()
        {
            WindowsManager.Open("Hail/13.0_DailyLogin/13.0_DailyLogin");
        }

        public bool ValidateSelection(int index, ButtonBaseController button)
        {
            // Refuses indices past the tab count; with the two tabs here, index 2 is refused.
            return index < _TabView.TabCount;
        }

        public void OnButtonSelected(int index, ButtonBaseController button)
        {
            // Tapping the tab that is already selected changes nothing.
            if(index == _TabView.CurrentTab)
            {
                return;
            }
            _TabView.SelectTab(index);
        }

        public List<TabViewCell> GetTabs()
        {
            return new List<TabViewCell>
            {
                _NewsTab,
                _MailboxTab
            };
        }

        public int GetDefaultTab()
        {
            return (int)_DefaultTab;
        }

        public void OnTabsSetup()
        {
            _TabButtons.Init(this, (int)_DefaultTab); 
        }
        public void OnTabChange(int previousTab, int currentTab)
        {
            Tabs selected = (Tabs)currentTab;
            SetHeaderText(selected);
        }

        public static bool CheckNewsAfterLastLogin()
        {
            bool showFollow = false;
            var mostRecentNews = GetMostRecentNews();
            if(mostRecentNews != null)
            {
                double lastLoginDate = GetLastLoginDate();
                double mostRecentNewsTimeStamp = mostRecentNews.Timestamp;
                
                // Strictly greater: a post stamped at exactly the stored login time does not count
                // as new.
                if(mostRecentNewsTimeStamp > lastLoginDate)
                {
                    showFollow = true;
                }
            }
            // Saved on every call, whatever the result. Example: last login 1000, newest post
            // 1500, so the result is true and the current time, say 2000, is stored. The next call
            // compares 1500 > 2000 and returns false.
            StoreLastLogin(ClientManager.Instance.GetUTCTime());
            return showFollow;
        }
        
        public static NewsData GetMostRecentNews()
        {
            List<NewsData> news = ClientManager.Instance.GiftService.News;
            NewsData mostRecentNews = null;

            if(news != null)
            {
                for(int i = 0; i < news.Count; i++)
                {
                    // On equal timestamps the earlier post in the list is kept.
                    if(mostRecentNews == null || news[i].Timestamp > mostRecentNews.Timestamp)
                    {
                        mostRecentNews = news[i];
                    }
                }
            }          
            return mostRecentNews;      
        }

        public static double GetLastLoginDate()
        {
            double lastLoginDate = 0;
            string userId = GetUserId();

            // Without a user ID this returns 0, so any news with a positive timestamp counts as
            // new.
            if(!string.IsNullOrEmpty(userId))
            {
                string loginKey = userId + PLAYER_PREFS_USER_LAST_LOGIN_KEY;
                if(PlayerPrefs.HasKey(loginKey))
                {
                    // PlayerPrefs stores a float. Second counts near 1.7 billion round to steps of
                    // 128 seconds.
                    lastLoginDate = PlayerPrefs.GetFloat(loginKey);
                }

                // A stored value of zero or less is treated as never logged in.
                if(lastLoginDate <= 0)
                {
                    lastLoginDate = 0;
                }
            }
            return lastLoginDate;
        }

        private static string GetUserId() {
            IUserProvider provider = ServiceLocator.Get<IUserProvider>();
            if (provider != null && provider.User != null) {
                return provider.User.Id;
            }
            // Returns an empty string when there is no provider or user. StoreLastLogin then
            // writes under the bare key.
            return string.Empty;
        }

        private static void StoreLastLogin(double loginDate)
        {
            string userId = GetUserId();
            string loginKey = userId + PLAYER_PREFS_USER_LAST_LOGIN_KEY;
            PlayerPrefs.SetFloat(loginKey, (float)loginDate);
            PlayerPrefs.Save();
        }

        public static void AutoOpenLatestNewsPost(Action onClose) {
            var popup = WindowsManager.Open<MessagingPopupController>("Hail/5.0_Messaging/5.0_MOTD_v2", UILayer.POPUP);
            // The close callback given here runs in Close before the window itself closes.
            popup.Init(onClose);
            popup.OpenOnLatestNewsView();
        }
    }
}
