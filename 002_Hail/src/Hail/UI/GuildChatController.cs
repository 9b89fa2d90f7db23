using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BELNEZA.Keystone.UI;
using UnityEngine.UI;
using BELNEZA.Events;
using BELNEZA.Client;
using BELNEZA.Keystone;
using TMPro;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using UI;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone.Services;
using UnityEngine.EventSystems;
using static BELNEZA.Client.Consumables;

namespace Hail.UI
{
	public class GuildChatController : UIMonoBehaviour, SimpleScrollView.ISimpleScrollViewDelegate, GuildChatOverlayController.IGuildChatOverlayDelegate, InputLayerController.IInputLayerListener 
	{
	    [SerializeField] private SimpleScrollView _MessagesList;
	    [SerializeField] private ScrollRect _MessageScrollRect;
		[SerializeField] private MobileKeyboardInputController _MessageInput;
	    [SerializeField] private GuildInfoGroupController _ActiveQuestInfoController;
	    [SerializeField] private TimerWidgetController _RequestCardTimer;
	    [SerializeField] private ButtonBaseController _RequestCardButton;
	    [SerializeField] private GameObject _FriendlyBattleGroup;
	    [SerializeField] private TextMeshProUGUI _OnlineMembers;
	    [SerializeField] private float _ChatBubbleYPadding = 45.0f;
	    [SerializeField] private float _ChatBubbleWidth = 270.0f;
	    [SerializeField] private GuildChatOverlayController _ChatOverlay;
	    [SerializeField] private GuildExperienceBarTooltip _GuildXpTooltip;
	    [SerializeField] private Vector3 _OffsetSoftCurrFX = new Vector3(0.3f, -0.15f, 0.0f);
	    [SerializeField] private InputLayerController _InputLayer;
	    public const string LAST_CHAT_MESSAGE_SEEN_TIMESTAMP_KEY = "LAST_CHAT_MESSAGE_SEEN_TIMESTAMP_KEY";

		BELNEZA.Client.Model.Guild _guild;

		List<ChatMessage> _chatMessages = new List<ChatMessage>();
		UnityEngine.UI.Text dynamicTextBox;
		bool _notifyOverlay = true;
		int _maxChatMessageLength = 256;
		int _newMessageCellIndex = -1;

		List<int> _donationMessagesIndexes = new List<int>();
		List<int> _topDonationMessagesIndexes = new List<int>();
		List<int> _botDonationMessagesIndexes = new List<int>();

	    void Awake()
	    {
			GameObject dynamicBox = UIPrefabsManager.Load("Hail/2.0_MainHub/Guilds/ChatBubbleUserDynamic");
			GameObject message = Utils.FindGameObject("Message", dynamicBox);
			dynamicTextBox = message.GetComponent<UnityEngine.UI.Text>();
	        _MessagesList.Delegate = this;
			_MessageInput.RegisterOnSubmit (OnEndEditMessage);
	        _maxChatMessageLength = GamedataManager.Instance.Gamedata.Constants.GetMaxChatMessageLength();

	        _MessageInput.SetMaxText(_maxChatMessageLength);

	        if (_MessageScrollRect != null)
	        {
	            _MessageScrollRect.onValueChanged.AddListener(OnScroll);
	        }

	        if (_ChatOverlay != null)
	        {
	            _ChatOverlay.Delegate = this;
	        }

	        if (_InputLayer != null)
	        {
	            _InputLayer.AddListener(this);
	        }
	    }

	    private void OnEnable()
	    {
            // Connect also reports through OnConnect, and the ON_CHAT_CONNECTED listener covers
            // later reconnections.
            ChatManager.Instance.Connect(OnConnect);
            GameEventsManager.Instance.RegisterListener("ON_CHAT_CONNECTED", OnConnect);
            GameEventsManager.Instance.RegisterListener("GUILD_MESSAGE_RECEIVED", OnMessage);
	        GameEventsManager.Instance.RegisterListener("ON_CURRENT_GUILD_UPDATED", RefreshInfo);
	    }

	    private void OnDisable()
	    {
	        GameEventsManager.Instance.UnregisterListener("GUILD_MESSAGE_RECEIVED", OnMessage);
	        GameEventsManager.Instance.UnregisterListener("ON_CHAT_CONNECTED", OnConnect);
	        GameEventsManager.Instance.UnregisterListener("ON_CURRENT_GUILD_UPDATED", RefreshInfo);
	        // Leaving the screen hides the friendly battle group and its dimmer, so they do not
	        // stay over other screens.
	        ToggleFriendlyBattleGroup(false);
	    }

        /// <summary>
        /// Pausing drops the event listeners; resuming resets the chat connection before
        /// reconnecting and registering again.
        /// </summary>
        public void OnApplicationPause(bool pause)
        {
            if (pause)
            {
                OnDisable();
            }
            else
            {
                ChatManager.Instance.ResetChatConnection();
                OnEnable();
            }
        }

        void Start()
        {
	        RefreshRequestCardView();
	        UpdateOverlay();
        }

		public void EditMessage()
		{
			if (_MessageInput != null) 
			{
                ToggleInputLayer(true);
                _MessageInput.OpenKeyboard();
			}
		}

		public void OnClickRequestCards()
		{
			GuildRequestCardController controller = WindowsManager.Open<GuildRequestCardController>("Hail/2.0_MainHub/Guilds/6.1.1_RequestCards");
			controller.Init(RefreshRequestCardView);
		}

        public void OnClickFriendlyBattle()
        {
            FriendlyBattlePopupController controller = WindowsManager.Open<FriendlyBattlePopupController>("Hail/2.0_MainHub/Guilds/6.1.2.1_FriendlyBattlePopup_v2");
            controller.Init(WaitForFriendlyBattle);
        }

        public void OnClickCancelFriendlyBattle()
        {
            ClientManager.Instance.GuildService.FriendlyCancel((error) => { });
            ToggleFriendlyBattleGroup(false);
        }

        void ToggleFriendlyBattleGroup(bool on)
        {
            _FriendlyBattleGroup.SetActive(on);
            if (on)
                WindowsManager.ShowLoading(LoadingViewType.DIMMER);
            else
                WindowsManager.HideLoading(LoadingViewType.DIMMER);

            MainHubController hubController = WindowsManager.GetLayerComponent<MainHubController>(UILayer.SCREEN);
            if (hubController != null)
            {
                hubController.ToggleScrollView(!on);
            }
        }

        void WaitForFriendlyBattle(FriendlyBattlePopupController.Config config)
        {
            // The first callback is the cancel path; the second gets the match result. Either way
            // the waiting group is closed, and on an error the battle does not start.
            ClientManager.Instance.GuildService.FriendlyRequest(config.Message, config.SelectedDeck, config.LevelId,
                () => { OnClickCancelFriendlyBattle(); },
                (response, error) =>
                {
                    ToggleFriendlyBattleGroup(false);
                    if (error != null)
                    {
                        return;
                    }

                    HailMode.HailData data = HailMode.BuildDataFromResponse(response);
                    data.HubScreen = MainHubController.HubScreens.Chat;
                    data.BattleMode = DataBattleMode.FRIENDLY;

                    LoadingScreenManager.Instance.FadeIn(12, () =>
                    {
                        GameModeManager.Instance.SetMode(GameModeManager.GameModeType.HailMode, data);
                    });
                });
            // Shown after the request is made; the response callback hides it again.
            ToggleFriendlyBattleGroup(true);
        }

        void RefreshInfo()
		{
			_ActiveQuestInfoController.Init(GuildTabController.CurrentGuild);
            if (_GuildXpTooltip != null)
            {
                // The tooltip needs the XP required for the next level; with no data for that
                // level it is left unchanged.
                GuildExperienceData guildXpData = GamedataProvider.Gamedata.GuildExperience.FindByLevel(GuildTabController.CurrentGuild.Level + 1);
                if (guildXpData != null)
                {
                    _GuildXpTooltip.Set(GuildTabController.CurrentGuild.Xp, guildXpData.ExpRequired, GuildTabController.CurrentGuild.Level);
                }
            }
		}

        void OnConnect()
		{
            // Takes the manager's list directly, so dividers inserted or removed here change the
            // same list the manager holds.
            _chatMessages = ChatManager.Instance.Messages;
            RefreshMessages();
		}

        void OnMessage()
		{
            _chatMessages = ChatManager.Instance.Messages;
            RefreshMessages(false);
		}

		void RefreshMessages(bool scrollToBottom = true)
		{
            bool isCurrentTab = false;

            MainHubController hubController = WindowsManager.GetLayerComponent<MainHubController>(UILayer.SCREEN);
            if (hubController != null)
            {
                if (hubController.GetCurrentTabType() == MainHubController.HubScreens.Chat)
                {
                    isCurrentTab = true;
                }
            }

            // The divider lives inside the message list itself, so the old one is removed first,
            // and the index reset, before a fresh one may be inserted.
            RemovePreviousNewMessagesDivider();

            _newMessageCellIndex = -1;

            // Index of the first message from someone else newer than the stored last-seen
            // timestamp, or -1 when nothing is stored, no user is available, or every newer
            // message is our own.
            int newMessageIndex = GetNewMessageIndex(_chatMessages);

            if (isCurrentTab)
            {

                if (_chatMessages.Count > 0)
                {
                    // Viewing the chat tab counts as having seen everything, so the newest
                    // message's timestamp is saved even before any divider is placed.
                    StoreLastMessageSeen(_chatMessages[_chatMessages.Count - 1]);

                    // A new-message index of 0 or 1 never gets a divider; only a position with at
                    // least two older cells before it is marked.
                    if (newMessageIndex > 1)
                    {
                        // On the visible tab the divider is added only when the cell just before
                        // the first new message is scrolled out of view, so a player reading along
                        // sees no separator.
                        if (_MessagesList != null && !_MessagesList.IsCellInView(newMessageIndex - 1))
                        {
                            AddNewMessagesDividerAtIndex(newMessageIndex);
                        }
                    }
                }

                
            }
            else
            {
                if (newMessageIndex > 1)
                {
                    AddNewMessagesDividerAtIndex(newMessageIndex);
                }
            }

            // When a message arrives while the player has scrolled up (normalized position above
            // 0.001), the list is re-sorted at the current offset instead of jumping to the
            // bottom.
            if (isCurrentTab && !scrollToBottom)
            {
                if (_MessageScrollRect != null && _MessageScrollRect.verticalNormalizedPosition > 0.001f)
                {
                    _MessagesList.Sort(_MessageScrollRect.content.anchoredPosition.y);
                }
                else
                {
                    // Overlay updates are paused during the programmatic scroll so OnScroll does
                    // not recompute badges mid-animation; the completion callback turns them back
                    // on.
                    _notifyOverlay = false;
                    _MessagesList.SetDirty();

                    if (_chatMessages.Count > 0)
                    {
                        _MessagesList.ScrollToIndex(_chatMessages.Count - 1, true, true, () =>
                        {
                            _notifyOverlay = true;
                        });
                    }
                }
            }
            else
            {
                _notifyOverlay = false;
                _MessagesList.SetDirty();
                
                if (_chatMessages.Count > 0)
                {
                    _MessagesList.ScrollToIndex(_chatMessages.Count - 1, true, true, () =>
                    {
                        _notifyOverlay = true;
                    });
                }
            }

            // Chat notifications are cleared only while the chat tab is the current hub tab.
            bool removeChatNotif = true;
            if (!isCurrentTab)
            {
                removeChatNotif = false;
            }

            if (removeChatNotif)
            {
                NotificationsManager.Instance.RemoveAllNotifications(NotificationType.CHAT);
            }
		}

		void ToggleInputLayer(bool on)
		{
			if (_InputLayer != null)
				_InputLayer.gameObject.SetActive(on);
		}
		
		public void OnEndEditMessage(string s)
		{
            ToggleInputLayer(false);

            // Empty submissions only close the input layer and send nothing.
            if (string.IsNullOrEmpty(s))
                return;

            ChatManager.Instance.SendChatMessage(s, (err) => {});
        }

        void RemovePreviousNewMessagesDivider()
        {
            // Scans from the end and stops at the first divider found, so at most one divider is
            // removed per call.
            for (int i = _chatMessages.Count - 1; i >= 0; i--)
            {
                if (_chatMessages[i].MessageType == GuildMessageTypes.NEW_MESSAGE_DIVIDER)
                {
                    _chatMessages.RemoveAt(i);
                    break;
                }
            }
        }

        void AddNewMessagesDividerAtIndex(int index)
        {
            ChatMessage divider = new ChatMessage();
            // Set through the raw field; -1 is assumed to match NEW_MESSAGE_DIVIDER, which
            // RemovePreviousNewMessagesDivider and GetCellPath look for.
            divider._messageType = -1;
            _chatMessages.Insert(index, divider);
            // Kept so the overlay and the new-message buttons can locate the divider cell.
            _newMessageCellIndex = index;
        }

		void RefreshRequestCardView()
		{
            string cardDonationTokenId = GamedataManager.Instance.Gamedata.Constants.GetCardDonationTimerTokenId();
	        InventoryToken cooldownToken = InventoryManager.Instance.Inventory.GetToken(cardDonationTokenId);
            var isDonating = false;
	        if (cooldownToken != null)
            {
                // The request button stays disabled while the cooldown token expires in the
                // future; the timer calls back into this method on expiry to re-enable it.
                if (cooldownToken.ExpiresAt > ClientManager.Instance.GetUTCTime())
                {
                    isDonating = true;
                }
            }

            if (isDonating)
            {
                _RequestCardTimer.gameObject.SetActive(true);
	            _RequestCardTimer.Init(cooldownToken.ExpiresAt, RefreshRequestCardView);
                _RequestCardButton.SetState(ButtonState.DISABLED);
	        }
	        else
	        {
                _RequestCardTimer.gameObject.SetActive(false);
                _RequestCardButton.SetState(ButtonState.ACTIVE);
	        }
		}

		public static float GetCellY(Text textBox, string message)
		{
			if(textBox != null)
			{
				// Lays the text out at the template box's size to count wrapped lines; height is
				// lines times the first line's height, or the font ascent (11 with no font) when
				// no lines were generated.
				textBox.cachedTextGenerator.Populate(message, textBox.GetGenerationSettings(textBox.GetComponent< RectTransform >().rect.size));
				int lineCount = textBox.cachedTextGenerator.lineCount;
				// Font ascent is the fallback when the generator produced no lines, e.g. for an
				// empty message.
				int lineHeight = textBox.font == null ? 11 : textBox.font.ascent;

				if(textBox.cachedTextGenerator.lines.Count > 0)
                    lineHeight = textBox.cachedTextGenerator.lines[0].height;
				
				return lineCount * lineHeight;
			}
			
			return 0.0f;
		}

		// SimpleScrollView.ISimpleScrollViewDelegate implementation
		public int CellCount()
		{
			return _chatMessages.Count;
		}

		public string GetCellPath(int index)
		{
			string path = string.Empty;
			switch (_chatMessages[index].MessageType)
			{
                case GuildMessageTypes.TEXT:
					// Own messages are recognised by nickname, not by user id.
					if(_chatMessages[index].From.Equals(ClientManager.Instance.User.Nickname))
						path = "Hail/2.0_MainHub/Guilds/ChatBubbleUserDynamic";
					else
						path = "Hail/2.0_MainHub/Guilds/ChatBubbleGuildMembersDynamic";
					break;
                case GuildMessageTypes.JOINED_GUILD:
					path = "Hail/2.0_MainHub/Guilds/ChatPositiveNotification";
					break;
                case GuildMessageTypes.LEFT_GUILD:
					path = "Hail/2.0_MainHub/Guilds/ChatNegativeNotification";
					break;
                case GuildMessageTypes.ASK_DONATION:
					path = "Hail/2.0_MainHub/Guilds/ChatDonationRequest";
					break;
                case GuildMessageTypes.USER_KICKED:
					path = "Hail/2.0_MainHub/Guilds/ChatNegativeNotification";
					break;
                case GuildMessageTypes.PROMOTED:
					path = "Hail/2.0_MainHub/Guilds/ChatPositiveNotification";
					break;
                case GuildMessageTypes.DEMOTED:
					path = "Hail/2.0_MainHub/Guilds/ChatNegativeNotification";
					break;
                case GuildMessageTypes.FRIENDLY_BATTLE:
                    path = "Hail/2.0_MainHub/Guilds/ChatFriendlyBattle";
                    break;
                case GuildMessageTypes.ASK_TO_JOIN:
                    path = "Hail/2.0_MainHub/Guilds/ChatJoinRequest";
                    break;
                case GuildMessageTypes.SHARE_REPLAY:
                    path = "Hail/2.0_MainHub/Guilds/ChatShare";
                    break;
                case GuildMessageTypes.NEW_MESSAGE_DIVIDER:
                    path = "Hail/2.0_MainHub/Guilds/ChatNewMessagesSeparator";
                    break;
                // Unknown message types give an empty path.
                default:
					break;
			}
			return path;
		}
		
		public void SetCell(int index, ScrollViewCell cell)
		{
			GuildChatCellBaseController cellController = cell.GetComponent<GuildChatCellBaseController>();
			if(cellController != null)
			{
				cellController.Init(_chatMessages[index]);
                if (_chatMessages[index].MessageType == GuildMessageTypes.ASK_DONATION)
                {
                    GuildChatCardRequestController baseJoinController = cellController as GuildChatCardRequestController;
                    if (baseJoinController != null)
                    {
                        baseJoinController.RunDonationRewardSequence = ShowDonationRewardsGained;
                    }
                }
            }
		}
		
		public Vector2 GetCellSize(int index)
		{
			if(_chatMessages[index].MessageType == GuildMessageTypes.TEXT)
			{
				// Only text bubbles get a measured size: wrapped text height plus padding, e.g. 3
				// lines of 20 plus 45 gives a 270 by 105 cell. Other types return zero, which
				// leaves their size to the scroll view.
				return new Vector2(_ChatBubbleWidth, GetCellY(dynamicTextBox, _chatMessages[index].Message) + _ChatBubbleYPadding);
			}
			else
			{
				return Vector2.zero;
			}
		}

		public void OnScroll(Vector2 pos)
		{
		    if (_notifyOverlay)
		    {
		        UpdateOverlay();
		    }
        }

        public void UpdateOverlay()
        {
            CheckDonationsOutOfView();
            CheckNewMessagesOutOfView();
        }
		
        public List<int> GetDonationMessageIndexes()
        {
            List<int> outIndexes = new List<int>();
            for (int i = 0; i < _chatMessages.Count; i++)
            {
	            if (_chatMessages[i].MessageType == GuildMessageTypes.ASK_DONATION)
	            {
					// Only requests the player can donate to are counted for the donation badges.
					if(GuildChatCardRequestController.GetDonationLimitStatus(_chatMessages[i]) == GuildChatCardRequestController.DonationLimitError.None)
					{
						outIndexes.Add(i);
		            }
	            }
	        }

	        return outIndexes;
	    }


	    public void CheckDonationsOutOfView()
	    {
	        int outOfViewTop = 0;
	        int outOfViewBot = 0;

            _donationMessagesIndexes = GetDonationMessageIndexes();
            _topDonationMessagesIndexes.Clear();
	        _botDonationMessagesIndexes.Clear();

	        for (int i = 0; i < _donationMessagesIndexes.Count; i++)
	        {
	            if (!_MessagesList.IsCellInView(_donationMessagesIndexes[i]))
	            {
	                // Cell positions are negative downward, so the absolute y is compared with the
	                // visible bounds to tell cells above the viewport from cells below it.
	                if (Mathf.Abs(_MessagesList.GetCellPosition(_donationMessagesIndexes[i]).y) < _MessagesList.GetMinVisibleBound())
	                {
	                    outOfViewTop++;
	                    _topDonationMessagesIndexes.Add(_donationMessagesIndexes[i]);
	                }
	                else if (Mathf.Abs(_MessagesList.GetCellPosition(_donationMessagesIndexes[i]).y) > _MessagesList.GetMaxVisibleBound())
	                {
	                    outOfViewBot++;
	                    _botDonationMessagesIndexes.Add(_donationMessagesIndexes[i]);
	                }
	            }
	        }


	        if (_ChatOverlay != null)
	        {
	            _ChatOverlay.ShowDonationsUp(outOfViewTop);
	            _ChatOverlay.ShowDonationsDown(outOfViewBot);
	        }
	    }

        public void CheckNewMessagesOutOfView()
        {
            if (_ChatOverlay != null)
            {
                if (_chatMessages.Count <= 0)
                {
                    _ChatOverlay.ShowNewMessagesDown(0);
                    _ChatOverlay.ShowNewMessagesUp(0);
                    _ChatOverlay.ToggleScrollDown(false);
                    return;
                }

                int outOfViewTop = 0;
                int outOfViewBot = 0;

                // Mirrors the divider rule: an index of 1 or less means no divider was placed.
                if (_newMessageCellIndex > 1)
                {
                    if (Mathf.Abs(_MessagesList.GetCellPosition(_newMessageCellIndex).y) < _MessagesList.GetMinVisibleBound())
                    {
                        outOfViewTop++;
                    }
                    else if (Mathf.Abs(_MessagesList.GetCellPosition(_newMessageCellIndex).y) > _MessagesList.GetMaxVisibleBound())
                    {
                        outOfViewBot++;
                    }
                }

                if (outOfViewTop <= 0 && outOfViewBot <= 0)
                {
                    if (_MessageScrollRect != null)
                    {
                        var lastIndex = _chatMessages.Count - 1;
                        if (lastIndex < 0) lastIndex = 0;

                        // The scroll-down button shows only when the view is not at the bottom and
                        // the last cell is out of view; the index is clamped to 0 for safety.
                        if (_MessageScrollRect.normalizedPosition.y > 0.00001f && !_MessagesList.IsCellInView(lastIndex))
                        {
                            _ChatOverlay.ToggleScrollDown(true);
                        }
                        else
                        {
                            _ChatOverlay.ToggleScrollDown(false);
                        }
                    }
                }
                else if (outOfViewTop > 0)
                {
                    // The badge counts cells after the divider, e.g. 10 cells with the divider at
                    // 6 shows 3.
                    _ChatOverlay.ShowNewMessagesUp(_chatMessages.Count - _newMessageCellIndex - 1);
                }
                else if (outOfViewBot > 0)
                {
                    _ChatOverlay.ShowNewMessagesDown(_chatMessages.Count - _newMessageCellIndex - 1);
                }
            }
        }

	    public void OnClickDonationsUp()
	    {
	        if (_MessagesList != null && _topDonationMessagesIndexes.Count > 0)
	        {
	            // Jumps to the nearest hidden request above, the last in the top list, since
	            // indexes were collected in ascending order.
	            float posY = Mathf.Abs(_MessagesList.GetCellPosition(_topDonationMessagesIndexes[_topDonationMessagesIndexes.Count - 1]).y);
                _MessagesList.ScrollToPosition(posY, false, null);
	        }
	    }

        public void OnClickDonationsDown()
        {
            if (_MessagesList != null && _botDonationMessagesIndexes.Count > 0)
            {
                // The first entry in the bottom list is the hidden request closest below the view.
                float posY = Mathf.Abs(_MessagesList.GetCellPosition(_botDonationMessagesIndexes[0]).y);
                _MessagesList.ScrollToPosition(posY, false, null);
            }
        }

        public void OnClickNewMessagesUp()
        {
            // Guards against a stale index after the list was replaced or shortened.
            if (_newMessageCellIndex > 0 && _newMessageCellIndex < _chatMessages.Count)
            {
                float posY = Mathf.Abs(_MessagesList.GetCellPosition(_newMessageCellIndex).y);
                // Clearing the index before scrolling stops CheckNewMessagesOutOfView from showing
                // the badge again for this divider.
                _newMessageCellIndex = -1;
                _MessagesList.ScrollToPosition(posY, false, () =>
                {
                    if (_ChatOverlay != null)
                    {
                        _ChatOverlay.ShowNewMessagesUp(0);
                    }
                });
            }
        }

        public void OnClickNewMessagesDown()
        {
            if (_newMessageCellIndex > 0 && _newMessageCellIndex < _chatMessages.Count)
            {
                float posY = Mathf.Abs(_MessagesList.GetCellPosition(_newMessageCellIndex).y);
                _newMessageCellIndex = -1;
                _MessagesList.ScrollToPosition(posY, false, () =>
                {
                    if (_ChatOverlay != null)
                    {
                        _ChatOverlay.ShowNewMessagesDown(0);
                    }
                });
            }
        }

        public void OnClickScrollDown()
        {
            if (_MessagesList != null)
            {
                _MessagesList.ScrollToBottom(false, () =>
                {
                    if (_MessageScrollRect != null)
                    {
                        // Snaps the ScrollRect fully to the bottom after the list scroll ends.
                        _MessageScrollRect.verticalNormalizedPosition = 0.0f;
                    }

                    if (_ChatOverlay != null)
                    {
                        _ChatOverlay.ToggleScrollDown(false);
                    }
                });
            }
        }

        public static void StoreLastMessageSeen(ChatMessage msg)
        {
            if (ServiceLocator.Get<IUserProvider>() != null && ServiceLocator.Get<IUserProvider>().User != null)
            {
                var id = ServiceLocator.Get<IUserProvider>().User.Id;
                // The key is suffixed with the user id so each account on the device keeps its own
                // last-seen timestamp.
                PlayerPrefs.SetString(LAST_CHAT_MESSAGE_SEEN_TIMESTAMP_KEY + id, msg.Timestamp.ToString());
                PlayerPrefs.Save();
            }
        }

        public static long GetLastMessageSeen()
        {
            if (ServiceLocator.Get<IUserProvider>() != null && ServiceLocator.Get<IUserProvider>().User != null)
            {
                var key = LAST_CHAT_MESSAGE_SEEN_TIMESTAMP_KEY + ServiceLocator.Get<IUserProvider>().User.Id;
                long value = -1;

                if (PlayerPrefs.HasKey(key))
                {
                    var result = PlayerPrefs.GetString(key);
                    // A missing or unparsable stored value reads as -1, which GetNewMessageIndex
                    // treats as no divider.
                    if (long.TryParse(result, out value))
                    {
                        return value;
                    }
                }
            }

            return -1;
        }

        public static int GetNewMessageIndex(List<ChatMessage> messages)
        {
            long timestamp = GetLastMessageSeen();
            if (timestamp < 0 || ServiceLocator.Get<IUserProvider>() == null || ServiceLocator.Get<IUserProvider>().User == null) 
                return -1;

            int firstIndex = -1;
            for (int i = 0; i < messages.Count; i++)
            {
                // Own messages never start the new section, even when newer than the stored
                // timestamp.
                if (!messages[i].From.Equals(ServiceLocator.Get<IUserProvider>().User.Nickname) && messages[i].Timestamp > timestamp)
                {
                    firstIndex = i;
                    break;
                }
            }

            return firstIndex;
        }

	    private void ShowDonationRewardsGained(GuildChatController.DonationRewardsConfig config)
	    {
	        if (config != null)
	        {
	            GlobalTopBarController.PlayCurrencyFlySequence(
                    config.XpGained,
                    UIColorsHelper.GetCurrencyColor(Types.TeamXP, Color.white),
                    config.OriginPosition,
                    GlobalTopBarController.FXStatType.Xp,
                    null);

	            // The soft currency effect starts slightly offset and 0.1 s after the XP effect so
	            // the two do not overlap; OnComplete runs only after the second effect.
	            config.OriginPosition += this._OffsetSoftCurrFX;

                StartCoroutine(RunActionAfterTime(0.1f, () =>
                {
                    GlobalTopBarController.PlayCurrencyFlySequence(
                        config.CurrencyGained,
                        UIColorsHelper.GetCurrencyColor(Types.SoftCurrency, Color.white),
                        config.OriginPosition,
                        GlobalTopBarController.FXStatType.SoftCurrency,
                        () =>
                        {
                            if (config.OnComplete != null)
                                config.OnComplete.Invoke();
                        });
                }));
            }
	    }

        private IEnumerator RunActionAfterTime(float t, Action action)
        {
            yield return new WaitForSeconds(t);
            if (action != null) 
                action.Invoke();
        }

        /// <summary>
        /// Any touch or drag start on the input layer closes the keyboard and hides the layer.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            _MessageInput.CloseKeyboard();
            ToggleInputLayer(false);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            _MessageInput.CloseKeyboard();
            ToggleInputLayer(false);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            _MessageInput.CloseKeyboard();
            ToggleInputLayer(false);
        }

        public void OnDrag(PointerEventData eventData)
        {
        }

        public void OnEndDrag(PointerEventData eventData)
        {
        }

        public class DonationRewardsConfig
	    {
	        public int CurrencyGained;
	        public int XpGained;
            public Vector3 OriginPosition;
	        public Action OnComplete;
	    }
	}	
}
