using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Globalization;
using UnityEngine;
using Facebook.Unity;
using UTNotifications;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using Adjust = com.adjust.sdk.Adjust;
using com.adjust.sdk;
using BestHTTP.SocketIO;
using BestHTTP.SocketIO.Events;
using BELNEZA.Keystone.Services;
using Hail.UI;
using BestHTTP;
using BELNEZA.Events;
using BELNEZA.Telemetry;
using BELNEZA.Keystone.UI;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Client.Gamedata;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BELNEZA.Client
{
    public class ClientManager : MonoBehaviour, IUserStatProvider, IUserProvider, ITimeProvider
    {
        // Everything server related eg tokens.
        public static string BELVAZO_USER_ID_KEY = "__user_id__";
        public static string BELVAZO_ACCESS_TOKEN_KEY = "__access_token__";
        public static string BELVAZO_GUEST_USER_TOKEN_KEY = "__guest_acount_token__";
        public static string BELVAZO_GUEST_USER_TOKEN_BACKUP_KEY = "__guest_acount_token_backup__";

        private static string ANDROID_KEY = "android-key";

        private static string FYBER_APP_ID_HEADER = "fyber-app-id";

        private static string FYBER_CLIENT_KEY_HEADER = "fyber-client-key";

        private static string FYBER_APP_ID = string.Empty;

        private static string FYBER_CLIENT_KEY = string.Empty;

        private static string _URI = Servers.DEV_1;
        
        public static bool registerUser = true;

        public delegate void OnConnectionStatusChangeDelegate(SpeedConnectionStatus status);

        public event OnConnectionStatusChangeDelegate OnConnectionSpeedStatusChange = delegate(SpeedConnectionStatus status) { };

        public SpeedConnectionStatus SpeedStatus
        {
            get { return _speedStatus; }

            set
            {
                _speedStatus = value;
                OnConnectionSpeedStatusChange(_speedStatus);
            }
        }

        public ResponseGameData GamedataInfo{ get{ return _serverGamedata; } }

        public ConnectionState State { get { return _state; } }

        private bool _isTrackingConnectivity = false;

        private SpeedConnectionStatus _speedStatus;

        private float _latencyAverage;

        private ConnectionState _state;

        private Client _client;

        private User _user;

        private string _socialUserId;

        private UserStat _stat;

        private string _token;

        private double _serverTs;

        private double _deltaTs;

        private string _userEmail;

        private ResponseGameData _serverGamedata;

        public List<ClientListener> subSystems = new List<ClientListener> ();

        private UserService _userService;
        private UserStatService _userStatService;
        private UserSettingsService _userSettingsService;
        private UserInventoryService _userInventoryService;
        private ProductService _productService;
        private AchievementService _achievementService;
        private GiftService _giftService;
        private PVPService _pvpService;
        private EventService _eventService;
        private ChatService _chatService;
        private GuildService _guildService;
        private HailPVPService _hailPVPService;
        private CardService _cardService;
        private SpectateService _spectateService;
        private TournamentService _tournamentService;
        private LiveEventsService _liveEventsService;
        private FyberPlugin.Settings _fyberSettings;

		public FyberPlugin.Settings FyberSettings{ get{ return _fyberSettings; } }
        public UserService UserService { get { return _userService; } }
        public UserStatService UserStatService { get { return _userStatService; } }
        public UserSettingsService UserSettingsService { get { return _userSettingsService; } }
        public UserInventoryService UserInventoryService { get { return _userInventoryService; } }

        public ProductService ProductService { get { return _productService; } }

        public AchievementService AchievementService { get { return _achievementService; } }

        public GiftService GiftService { get { return _giftService; } }

        public PVPService PVPService { get { return _pvpService; } }

        public EventService EventService { get { return _eventService; } }

        public ChatService ChatService { get { return _chatService; } }

        public GuildService GuildService { get { return _guildService; } }

        public HailPVPService HailPVPService { get { return _hailPVPService; } }

        public LiveEventsService LiveEventsService { get { return _liveEventsService; } }

        public CardService CardService{ get{ return _cardService; } }

        public SpectateService SpectateService { get { return _spectateService; } }

        public TournamentService TournamentService { get { return _tournamentService; } }

        public bool HasSlowConnection { get; private set; }

        public Client Client{ get { return _client; } }
        public User User{ get { return _user; } }
        public UserStat UserStat{ get { return _stat; } }

        public UserStat PreviousUserStat {
            get;
            set;
        }

        public void StoreCurrentUserStat ()
        {
            PreviousUserStat = UserStat.Clone (_stat);
        }

        public double ServerTS{
            get{
                return _serverTs;
            }
        }

        public double DeltaTS{
            get{
                return _deltaTs;
            }
        }

        public bool Initialized {
            get {
                return IsClientReady;
            }
        }

        public bool IsClientReady
        {
            get { return HasClientDataDownloaded; }
        }
        
        private bool _hasClientDatadownloaded;
        
        public bool HasClientDataDownloaded
        {
            get { return _hasClientDatadownloaded;}
            private set
            {
                _hasClientDatadownloaded = value;

                if (value)
                {
                    gameObject.SendMessage ("OnClientDataDownloaded", SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        private static ClientManager _this;
        public static ClientManager Instance {
            get{ return _this; }
        }

        public static bool _loggingOut = false;
        public static double pauseStartTime = 0;

        void Awake ()
        {
            _this = this;

            gameObject.name = "ClientManager";
             
            // Start in disconnected state
            SetState(ConnectionState.DISCONNECTED, true);      
            SetupPlayGames();
        }

        public static void UpgradeEncryptedPrefs()
        {
        }

        private Dictionary<string, ClientEvent> clientEventList = new Dictionary<string, ClientEvent> ();

        public bool IsUserSignedWithGameCenter ()
        {
            return User != null && User.GameCenter != null && User.GameCenter.ID != null;
        }

        public bool IsUserSignedWithGooglePlay ()
        {
            return User != null && User.Google != null && User.Google.ID != null;
        }
   
        public bool IsUserSignedWithFacebook ()
        {
            return User != null && User.Facebook != null && User.Facebook.ID != null;
        }

        public void SetupPlayGames()
        {
            PlayGamesPlatform.Activate();
        }

        void InitializeFB ()	
        {
            if (FB.IsInitialized)
            {
                FB.ActivateApp();
                return;
            }

            // call the function to init facebook on the object
            FB.Init (delegate() { FB.ActivateApp();},null);	
        }

        private void InitGCM ()
        {
            // for notifications
            Manager _notificatinoManager = Manager.Instance;
            _notificatinoManager.OnSendRegistrationId += SendRegistrationId;
            bool _result = _notificatinoManager.Initialize (false, 0, false);
       
            ClearLocalNotification ();
        }

        protected void SendRegistrationId (string providerName, string registrationId)
        {
            _androidGCMRegistrationId = registrationId;
        }

        /// <summary>
        /// Resets the local address.
        /// </summary>
        public static void ResetLocalAddress ()
        {
            Servers.LOCAL = "http://localhost:3000";
        }

        public static void SetURI(string uri)
        {
            _URI = uri;
        }
        
        public static string GetURI()
        {
            return _URI;
        }

        // connect and login to Hail Server
        public void Connect ()
        {
            HasClientDataDownloaded = false;
            StopRequestTimer ();   

            Disconnect (true);

            SetState (ConnectionState.CONNECTING, true);
            WindowsManager.ShowLoading (LoadingViewType.SERVER, false, false);

            GetServerURI (() => {
                WindowsManager.HideLoading (LoadingViewType.SERVER);

                SetupClient ();
            });
        }

        public void Logout ()
        {
            _loggingOut = true;

            Disconnect ();
        }

        public void Close ()
        {
            if (_client != null) {
                _client.Close ();
            }
        }

        public void Disconnect (bool reconnect = true)
        {
            if (_client != null) {

                if (IsForceCloseSocketEnabled ()) {
                    HTTPManager.CloseAllConnections ();
                }

                _client.Disconnect ();

                _user = null;

                StopRequestTimer ();

                if (reconnect) {
                    HasClientDataDownloaded = false;
                    SetState (ConnectionState.CONNECTING, true);
                }
            }

            if (ChatManager.Instance != null) {
                ChatManager.Instance.ResetChatConnection ();
            }
        }

        private void SetupClient()
        {
            if (string.IsNullOrEmpty(_androidGCMRegistrationId))
            {
                InitGCM();
            }

            ClientErrorManager _errorManager = this.GetComponent<ClientErrorManager>();

            if (_errorManager == null)
            {
                this.gameObject.AddComponent<ClientErrorManager>();
            }
            
            _client = new Client(_URI);
            if (!Setup.ForceHTTP)
            {
                SocketConnect();
            }
            
            SetupMiddlewares();
            SetupWindowManagerMiddleware ();
            
            _userService = new UserService();
            _userStatService = new UserStatService();
            _userSettingsService = new UserSettingsService();
            _userInventoryService = new UserInventoryService();
            _productService = new ProductService();
            _achievementService = new AchievementService();
            _giftService = new GiftService();
            _pvpService = new PVPService();
            _eventService = new EventService();
            _chatService = new ChatService();
            _guildService = new GuildService();
            _hailPVPService = new HailPVPService();
            _cardService = new CardService();
            _spectateService = new SpectateService();
            _tournamentService = new TournamentService();
            _liveEventsService = new LiveEventsService();
            
            if (Setup.ForceHTTP || !Setup.ForceSocketIO)
            {
                SetState(ConnectionState.CONNECTED, true);
                Login();
            }
        }

        private void SocketConnect()
        {
            if (_client != null) 
            {
                _client.Connect(null);
                _client.OnConnect(OnConnected);
                _client.OnDisconnect(OnDisconnected);
                _client.OnError(OnError);
                _client.OnReconnecting(OnReconnecting);
                _client.OnReconnectFailed(OnReconnectFailed);
                _client.OnReconnect(OnConnected);
            }
        }

        #region Defaults Socket Message
        private void SetupDefaultMessages ()
        {
            _client.Off("achievementReceived");
            _client.On<AchievementsWrapper>("achievementReceived", (err, res) => {
                if (err != null) { return; }

                for (int i = 0; i < res.Achievements.Count; i++) {
                    AchievementData data = res.Achievements[i].GetAchievementData();
                    AchievementsManager.Instance.UpdateAchievement(data, 100f);
                    NotificationsManager.Instance.StoreNewNotification(NotificationType.QUESTS, data.Id, null);
                    if (!string.IsNullOrEmpty(data.ResetFreq) && data.ResetFreq.Equals("DAILY")) {
                        NotificationsManager.Instance.StoreNewNotification(NotificationType.DAILY_QUESTS, data.Id, null);
                    }
                    else
                    {
                        NotificationsManager.Instance.StoreNewNotification(NotificationType.STORY_QUESTS, data.Id, null);
                    }
                }
                if (res.Achievements.Count > 0) {
                    GameEventsManager.Instance.BroadcastMessage("QUEST_RECEIVED");
                }
            });

            _client.Off("achievementUpdate");
            _client.On<AchievementsQuestsResponse>("achievementUpdate", (err, res) => {
                if (err != null) { return; }
                
                if (res.Quests!=null && res.Quests.Count > 0 )
                {
                    if (Hail.QuestManager.Instance != null)
                    {
                        Hail.QuestManager.Instance.UpdateActiveQuest(res.Quests[0], false);
                    }
                    GameEventsManager.Instance.BroadcastMessage("QUEST_UPDATED");
                }
            });
        }
        #endregion

        #region Client Middlewares
        private void StartRequestTimer (int attempt)
        {
            _requestTimer = 0;
            _requestAttempt = attempt;
        }

        private int _requestAttempt = 0;
        private float _requestTimer = 0;

        public void StopRequestTimer ()
        {
            _requestTimer = 0;
            _requestAttempt = 0;
            _slowConnectionTelemetrySent = false;
            
            TryToHideSlowConnectionThrobber();
        }

        public void SetupWindowManagerMiddleware ()
        {
            _client.Middleware.BeforeRequest ((req) => {
                if (req.Attempt>0) { return; }

                if (!req.IsBackground) {
                    StartRequestTimer(req.Attempt);
                }


            });

            _client.Middleware.AfterResponse ((err, res) => {
                if (res == null || res.OriginalRequest == null || !res.OriginalRequest.IsBackground) {
                    StopRequestTimer();
                }
            });
        }

        private void SetupMiddlewares ()
        {
            _client.Middleware.BeforeRequest ((req) => {
                string token = null;
                string localToken = GetAccessToken();
                if (!string.IsNullOrEmpty(localToken)) {
                    token = localToken;
                }
                if (_user != null && _token != null) {
                    string requestId = _user.Id + "-" + req.RequestId;
                    req.Header("belneza-req-id", requestId);
                    token = _token;
                }

                if (token != null) {
                    req.Header("belneza-token", token);
                }

                req.Header("belneza-device-id", PlatformHelper.Instance.DeviceID);
                req.Header("belneza-version", AppVersion.APP_VERSION);
                req.Header ("belneza-platform", Platform ());
                req.Header ("belneza-bundle", Application.identifier);
                req.Header("belneza-cl", BuildInfo.CL);

                if (GamedataManager.Instance != null && !string.IsNullOrEmpty(GamedataManager.Instance.Version)) {
                    req.Header("belneza-data-version", GamedataManager.Instance.Version);
                }
            });

            _client.Middleware.AfterResponse ((err, res) => {
                if (res!=null) {
	                if (res.ResponseId!=null) {
						if (_receivedMessages.Contains(res.ResponseId))
						{
							return;
						}
						_receivedMessages.Add(res.ResponseId);
					}				
                }
				if (err != null)
				{
	                if (IsForceCloseSocketEnabled () && err.statusCode == 0) {
	                    HTTPManager.CloseAllConnections ();
	                    _client.Disconnect();
	                    SocketConnect();
	                }
	                if (err.statusCode == ClientErrorCodes.STATUS_MAINTENANCE_MODE) 
	                {
	                    FatalError("ID_ERROR_MAINTENANCE_MODE");
	                    return;
	                }
                    
	                if (err.statusCode == ClientErrorCodes.INVALID_SESSION_FORCE_LOGOUT) 
	                {
	                    FatalError("ID_ERROR_INVALID_SESSION");
	                    return;
	                }
                    
	                if (err.statusCode == ClientErrorCodes.DATA_UPDATE)
	                {
	                    Alert.Config config = new Alert.Config
	                    {
	                        Title = LocalizationManager.Instance.Localize("ID_ERROR_GAMEDATAUPDATE_TITLE"),
	                        Message = LocalizationManager.Instance.Localize("ID_ERROR_GAMEDATAUPDATE_MESSAGE"),
	                        WindowActions = new List<Action> { ClientErrorManager.OnConfirmQuit },
	                        ButtonInfo = new List<string> { LocalizationManager.Instance.Localize("ID_ERROR_GAMEDATA_UPDATE_BUTTON") },
	                        ShowClose = false,
	                    };
	                    Alert.Show(config);
	                    return;
	                }

	                if (err.statusCode == ClientErrorCodes.STATUS_FORCE_UPDATE)
	                {
	                    Alert.Config config = new Alert.Config
	                    {
	                        Title = LocalizationManager.Instance.Localize("ID_ERROR_FORCE_UPDATE_TITLE"),
	                        Message = LocalizationManager.Instance.Localize("ID_ERROR_FORCE_UPDATE_MESSAGE"),
	                        WindowActions = new List<Action> { this.OnForceUpdate },
	                        ButtonInfo = new List<string> { LocalizationManager.Instance.Localize("ID_ERROR_FORCE_UPDATE_BUTTON") },
	                        PrefabName = "Hail/0.0_Global/GlobalPopup",
	                        ShowClose = false,
	                    };
	                    Alert.Show(config);
	                    return;
	                }

					// invalid or expired token
					if (err.statusCode == ClientErrorCodes.TOKEN_EXPIRE_STATUS_CODE)
					{
						RenewToken ();
						return;
					}

					if (!err.silent) {
						if(!IsClientReady || err.fatal)
						{
							FatalError(err.message);
							return;
						}
					}
					
					if (!err.silent) {				
						ClientErrorManager.ShowErrorMessage(err.message);
					}					

					return;
				}
				
				ClientErrorManager.ResetErrorCounter();
                
				if (res == null)
				{
					return;
				}
				
				if (res.user != null) {
					_user = res.user;
				}

				if (res.headers != null && res.headers["token"] != null) {
					_token = res.headers ["token"];
					SetAccessToken (_token);
                }

				if (res.stat != null) {
					bool leagueUp = false;
					
					if (GamedataManager.Instance != null && GamedataManager.Instance.Gamedata != null)
					{
					    int change = (int)(res.stat.SoftCurrency - _stat.SoftCurrency);
					    int changePremium = res.stat.TotalPremiumCurrency - _stat.TotalPremiumCurrency;
					    int changePrism = (int) (res.stat.PrismCurrency - _stat.PrismCurrency);
                    
					    if (res.stat.League > _stat.League)
					    {
					        leagueUp = true;
					    }
					}
					
					_stat = res.stat;
					if (leagueUp && CardManager.Instance != null)
					{
					    CardManager.Instance.CheckAndUnlockTowersAndAbilitiesForLeague((int)res.stat.League);
					}
					
					GameEventsManager.Instance.BroadcastMessage ("USER_STATS_UPDATED");
				}

				if (res.Inventory != null) {
					InventoryManager.Instance.UpdateInventory (res.Inventory);
				}

				if (res.Card != null)
				{
					CardManager.Instance.UpdateCard(res.Card);
				}

				if (res.Deck != null)
				{
					CardManager.Instance.UpdateDeck(res.Deck);
				}

				if (res.TS > _serverTs) {
					_serverTs = res.TS;
					_deltaTs = Time.realtimeSinceStartup;
				}

				_serverGamedata = res.gamedata;

				if (res.headers!=null && res.headers.ContainsKey(ANDROID_KEY))
				{
					InAppPurchaseManager.Initialize(res.headers[ANDROID_KEY]);
				}

                CheckForSlowConnection(res);
                
                if (res.headers!=null && res.headers.ContainsKey(FYBER_APP_ID_HEADER))
                {
                    FYBER_APP_ID = res.headers[FYBER_APP_ID_HEADER];
                }
                
                if (res.headers!=null && res.headers.ContainsKey(FYBER_CLIENT_KEY_HEADER))
                {
                    FYBER_CLIENT_KEY = res.headers[FYBER_CLIENT_KEY_HEADER];
                }
			});
        }

        void CheckForSlowConnection(BaseResponseWrapper response) {
            if (GamedataManager.Instance == null || GamedataManager.Instance.Gamedata == null) {
                return;
            }
            bool trackConnectivity = GamedataManager.Instance.Gamedata.Constants.GetBoolConstant("track_connectivity", false);
            if (!trackConnectivity)
            {
                if (_isTrackingConnectivity)
                {
                    _isTrackingConnectivity = false;
                    SpeedStatus = SpeedConnectionStatus.NORMAL;
                }
                return;
            }

            _isTrackingConnectivity = true;
            _latencyAverage = this.Client.GetAverageLatency();
            int slowResponseThreshold = GamedataManager.Instance.Gamedata.Constants.GetConstantIntByID("slow_response_threshold");
            int criticalSlowResponseThreshold = GamedataManager.Instance.Gamedata.Constants.GetConstantIntByID("critical_slow_response_threshold");
            
            if (_latencyAverage >= criticalSlowResponseThreshold)
            {
                SpeedStatus = SpeedConnectionStatus.CRITICAL;
                return;
            }
            
            if (_latencyAverage > slowResponseThreshold && _latencyAverage < criticalSlowResponseThreshold)
            {
                SpeedStatus = SpeedConnectionStatus.SLOW;
                return;
            }

            SpeedStatus = SpeedConnectionStatus.NORMAL;
        }
        
        bool IsForceCloseSocketEnabled ()
        {
            int force = 0;
            try {
                force = GamedataManager.Instance.Gamedata.Constants.GetIntConstant ("force_stream_close", 0);
            } catch (Exception) {
            }
            bool result = (force == 1);
            return result;
        }

        void OnForceUpdate()
        {
            string url = GamedataManager.Instance.Gamedata.Constants.FindByPK("android_store").Value;
            Application.OpenURL(url);
        }

        public void StopHeartbeat() {
            if (_heartbeatCoroutine != null) {
                StopCoroutine(_heartbeatCoroutine);
                _heartbeatCoroutine = null;
            }
        }

        IEnumerator HeartbeatCoroutine() {
            if (User == null) {
                yield break;
            }
            bool done = false;
            HeartbeatCall((err, res) => {
                done = true;
            });
            while(!done) {
                yield return null;
            }
            yield return new WaitForSeconds(GamedataManager.Instance.Gamedata.Constants.GetHeartbeatTimeout());

            if (User != null)
            {
                StartHeartbeatCoroutine();
            }
            
        }

        void HeartbeatCall(Action<ResponseError, OZResponseWrapper<BaseResponseWrapper>> callback) {
            if (User == null) {
                callback(null, null);
                return;
            }
            _client.At ("/user/heartbeat").Get<OZResponseWrapper<BaseResponseWrapper>>((err, res) => {
                callback(err, res);
            });
        }


        private void StartHeartbeatCoroutine() {
            _heartbeatCoroutine = HeartbeatCoroutine();
            StartCoroutine(_heartbeatCoroutine);
        }
        private IEnumerator _heartbeatCoroutine;
        #endregion

        #region IUser
        private int _googlePlayLoginAttempt = 0;
        private string _androidGCMRegistrationId;

        public string Platform() {
            if (Application.isEditor) {
                return "unity_editor";
            }
            
            if (Application.platform == RuntimePlatform.Android) {
                return "android";
            }
            
            if (Application.platform == RuntimePlatform.IPhonePlayer) {
                return "ios";
            }

            return string.Empty;
        }

        public string DeviceToken() {
            if (_androidGCMRegistrationId != null) {
                return _androidGCMRegistrationId;
            }
            return string.Empty;
        }

        public double GetLocalTime (){
            double deltaRealtime = Time.realtimeSinceStartup - DeltaTS;
            
            double deltaTimezone = User.TimeZone * Hail.Constants.TimeConstants.SECONDS_IN_HOUR;
            double localTs = ServerTS / 1000 + deltaRealtime + deltaTimezone;
            
            return localTs;
        }
        
        public double GetUTCTime(){
            double deltaRealtime = Time.realtimeSinceStartup - DeltaTS;
            double timeSeconds = ServerTS / 1000 + deltaRealtime;
            
            return timeSeconds;
        }
        
        public double GetUTCTimeMilliseconds()
        {
            double deltaRealtime = (Time.realtimeSinceStartup * 1000) - (DeltaTS * 1000);
            double timeSeconds = ServerTS + deltaRealtime;
            
            return timeSeconds;   
        }
        
        private System.DateTime UnixTimeStampToLocalDateTime( double unixTimeStamp )
        {
            // Unix timestamp is seconds past epoch
            System.DateTime dtDateTime = new System.DateTime(1970,1,1,0,0,0,0, System.DateTimeKind.Utc);
            dtDateTime = dtDateTime.AddSeconds( unixTimeStamp ).ToLocalTime();
            
            UpdateCurrentCulture();
            
            return dtDateTime;
        }

        private System.Globalization.CultureInfo UpdateCurrentCulture()
        {
            if (LocalizationManager.Instance != null) {
            
                try {
                    System.Globalization.CultureInfo cultureInfo = System.Globalization.CultureInfo.GetCultureInfo(LocalizationManager.Instance.Localize("ID_TIME_CULTURE_INFO"));
                    if (cultureInfo != null && System.Threading.Thread.CurrentThread != null) {
                        System.Threading.Thread.CurrentThread.CurrentCulture = cultureInfo;
                    }  
                    return cultureInfo;
                }
                catch (Exception) {
                }

                return null;
            }
            
            return null;
        }
        
        public System.Globalization.CultureInfo GetCultureInfo()
        {
            return UpdateCurrentCulture();
        }

        /// <summary>
        /// Requests UTC time from server timestamp
        /// </summary>
        /// <returns>DatetTime object in UTC referencing server time</returns>
        public System.DateTime GetUTCDateTime()
        {
            System.DateTime dtDateTime = new System.DateTime(1970,1,1,0,0,0,0, System.DateTimeKind.Utc);
            dtDateTime = dtDateTime.AddSeconds(GetUTCTime());
            
            return dtDateTime;
        }

        public DateTime GetLocalTimeByUTCTimestamp(long utcTimestampSeconds)
        {
            return UnixTimeStampToLocalDateTime(utcTimestampSeconds);
        }
        #endregion

        #region Time
        protected void OnDestroy ()
        {
            ScheduleAllLocalNotifications ();
            if (_client != null) {
                if (IsForceCloseSocketEnabled ()) {
                    HTTPManager.CloseAllConnections ();
                }
                
                _client.Disconnect ();
                _client.Close ();
            }
            _this = null;
        }

        void SetState (ConnectionState st, bool updateSubSystems)
        {
            _state = st;

            if (updateSubSystems) {
                for (int i=0; i<subSystems.Count; i++) {
                    subSystems [i].OnSubSystemState (_state);
                }
            }
        }

        public void AppendLoginLog (string log)
        {
            if (LoginManager.Instance != null) {
                LoginManager.Instance.AppendLog (log);
            }
        }
        
        void ScheduleAllLocalNotifications ()
        {
            if (Instance && Instance.User != null && !string.IsNullOrEmpty (Instance.User.PushToken) && GamedataManager.Instance && GamedataManager.Instance.Gamedata != null) {
               
                ClearLocalNotification ();
                int reminderTime = 0;

                if ( InventoryManager.Instance && InventoryManager.Instance.HasAvailableChest ())
                {
					reminderTime = GamedataManager.Instance.Gamedata.Constants.GetConstantIntByID ("push_local_toastr_reminder_time");
					string message = LocalizationManager.Instance.Localize("ID_PUSH_FORGOT_TO_OPEN");
					string title = GamedataManager.Instance.Gamedata.Constants.GetStringConstant ("PUSH_GAME_TITLE");

					if (UTNotifications.Manager.Instance)
                        UTNotifications.Manager.Instance.ScheduleNotification (reminderTime, title, message, 2, null, "game_android_icons");
                }
            }
        }

        void ClearLocalNotification ()
        {
			if (UTNotifications.Manager.Instance)
				UTNotifications.Manager.Instance.CancelAllNotifications ();
        }

        public void OnApplicationPause (bool result)
        {
            if (!result) {
                ClearLocalNotification ();
                Time.timeScale = 1f;
                double _timeDiff = TimeHelper.realtimeSinceStartup - pauseStartTime;
                if (_timeDiff>=60)
                {
                     StartCoroutine(CheckAuthentication());
                }
                else
                {
                    HeartbeatCall ((err,res) =>{
                        return;
                    });
                    if (ChatManager.Instance != null) {
                        ChatManager.Instance.ResetChatConnection ();
                    }
                }
            } else {
                ScheduleAllLocalNotifications ();
                pauseStartTime = TimeHelper.realtimeSinceStartup;
            }
        }

        IEnumerator CheckAuthentication()
        {
            yield return null;
            ClientErrorManager.OnConfirmQuit();
        }
        #endregion

        #region Login

        public void RegisterPush (Action<ResponseError> callback)
        {
            _pushRegisterCallback = callback;
            StartCoroutine (WaitForPush ());
        }

        private int maxPushAttempts = 15;
        private Action<ResponseError> _pushRegisterCallback;

        IEnumerator WaitForPush ()
        {
            int attempt = 0;
            string deviceToken = null;
          
            while (attempt <= maxPushAttempts && string.IsNullOrEmpty (deviceToken)) {
                yield return new WaitForSeconds (0.2f);
                attempt += 1;
                deviceToken = DeviceToken ();
            }

            if (string.IsNullOrEmpty (deviceToken)) {
                _pushRegisterCallback (ResponseError.Aborted ());
                yield break;
            }

            UserService.SetupPushNotifications (_pushRegisterCallback);
        }

        private void SetLastGoogleLoginToken ()
        {
            if (Instance != null) {
                if (Instance.User != null && Instance.User.Google != null) {
                    EncryptedPlayerPrefs.SetString ("GIP", Instance.User.Google.ID);
                } else {
                    EncryptedPlayerPrefs.SetString ("GIP", "G");
                }
                EncryptedPlayerPrefs.Save ();
            }
        }

        public void SwitchAccount ()
        {
            _socialUserId = null;
            SetLastGoogleLoginToken ();
            PlayerPrefs.DeleteAll ();
            ClientErrorManager.DisplayForceQuit ();
        }

        // login to HailServer
        private void Login ()
        {
            _googlePlayLoginAttempt = 0;
            HasClientDataDownloaded = false;
            StopAllCoroutines ();

            LoginFlow ();
        }


        public void GetServerURI(Action callback)
        {
            string serversConfigUrl = $"https://config.example/servers/{Platform()}/{AppVersion.APP_VERSION}.json";
            Client serversConfigClient = new Client (null);
            serversConfigClient.At (serversConfigUrl).RawResponse().Get<BaseResponseWrapper> ((err, baseResponse) => {
                if (err != null) {
                    GetServerURIFromDefaultConfigFile(callback);
                    return;
                }
                string serverUrl = null;
                try
                {
                    Dictionary<string, string> serversMap = JsonConvert.DeserializeObject<Dictionary<string, string>>(baseResponse.httpResponse.DataAsText);
                    if (serversMap.ContainsKey("server"))
                    {
                        serverUrl = serversMap["server"];
                    }
                }
                catch (Exception)
                {
                }

                if (string.IsNullOrEmpty(serverUrl) || serverUrl.Length < 5)
                {
                    GetServerURIFromDefaultConfigFile(callback);
                    return;
                }
                
                SetURI(serverUrl);
                callback();
            });
        }

        private void GetServerURIFromDefaultConfigFile(Action callback)
        {
            string serversConfigUrl = "https://config.example/production.json";
            Client serversConfigClient = new Client (null);
            serversConfigClient.At (serversConfigUrl).RawResponse().Get<BaseResponseWrapper> ((err, baseResponse) => {
                if (err != null) {
                    // default action: use prod
                    SetURI(AppVersion.DEFAULT_PROD_SERVER);
                    callback();
                    return;
                }

                string serverUrl = AppVersion.DEFAULT_PROD_SERVER;

                try
                {
                    Dictionary<string, object> serversMap = JsonConvert.DeserializeObject<Dictionary<string, object>>(baseResponse.httpResponse.DataAsText);
                    if (serversMap != null)
                    {
                        if (serversMap.ContainsKey("default"))
                        {
                            serverUrl = serversMap["default"].ToString();
                        }
                     
                        
                        string platform = Platform();
                        if (serversMap.ContainsKey(platform))
                        {
                            JObject platformObject = serversMap[platform] as JObject;
                            if (platformObject!=null)
                            {
                                if (platformObject[AppVersion.APP_VERSION]!=null)
                                {
                                    serverUrl = platformObject[AppVersion.APP_VERSION].ToString();
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }

                if (string.IsNullOrEmpty(serverUrl))
                {
                    serverUrl = AppVersion.DEFAULT_PROD_SERVER;
                }
                
                SetURI(serverUrl);
                callback();
            });
        }

        IEnumerator ListenForAdjust()
        {
            while (Instance && !Instance.IsClientReady)
            {
                yield return null;
            }

            AdjustAttribution ab = Adjust.getAttribution();

            while (!Setup.AttributionReady && ab == null)
            {
                yield return null;
            }

            ab = Adjust.getAttribution();

            if (ab == null)
            {
                yield break;
            }

            string adjustAttribution =  JsonConvert.SerializeObject(
                new Dictionary<string, string>()
                {
                    {"adid", ab.adid},
                    {"network", ab.network},
                    {"adgroup", ab.adgroup},
                    {"campaign", ab.campaign},
                    {"creative", ab.creative},
                    {"clickLabel", ab.clickLabel},
                    {"trackerName", ab.trackerName},
                    {"trackerToken", ab.trackerToken}
                });
                
            _userService.SetUserAttribution(adjustAttribution);
        }

        private void LoginFlow ()
        {
            ClientErrorManager.FatalErrorActive = false;

            AppendLoginLog (LocalizationManager.Instance.Localize("ID_SET_1_STEP_1"));

            string accessToken = GetAccessToken();
            string guestAccessToken = GetUserGuestAccessToken();

            if (string.IsNullOrEmpty(accessToken) && string.IsNullOrEmpty(guestAccessToken))
            {
                StartCoroutine(ListenForAdjust());
            }

            WindowsManager.ShowLoading (LoadingViewType.SERVER, false, false);

            AuthenticationManager.Instance.Authenticate((result) => {
            	WindowsManager.HideLoading (LoadingViewType.SERVER);

            	// check for tokens;
            	LoginWithTokens ();
				#if UNITY_ANDROID
				AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
				AndroidJavaObject jo = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
				if (jo != null)
					jo.Call("SetUpGoogleApiClient");
				#endif
            }, false);
        }

        private void LoginWithTokens ()
        {
            string accessToken = GetAccessToken ();

            if (!string.IsNullOrEmpty (accessToken)) {
                AppendLoginLog (LocalizationManager.Instance.Localize("ID_SET_1_STEP_2"));
                LoginWithAccessToken (accessToken);
            } else {
                AppendLoginLog (LocalizationManager.Instance.Localize("ID_SET_1_STEP_2"));
                GuestAccount ();
            }
        }

        private void RenewToken ()
        {
            DeleteAccessToken ();
            ClientErrorManager.OnConfirmQuit ();
        }

        //----------------------------------------------------
        // ACCOUNT FLOW
        //----------------------------------------------------
        private void GuestAccount ()
        {
            string token = GetUserGuestAccessToken ();
            if (!string.IsNullOrEmpty (token)) {
                // guest account
                GuestAccountAccessTokenLogin();
            } else {
                // create guest account for the first time
                WindowsManager.ShowLoading (LoadingViewType.SERVER, false, false);
                _userService.CreateGuestAccount ((err, newToken) => {
                    WindowsManager.HideLoading (LoadingViewType.SERVER);
                    if (err != null) {
                        return;
                    }
                    SetUserGuestAccessToken (newToken);
                    GuestAccountAccessTokenLogin ();
                });
            }
        }

        private void GuestAccountAccessTokenLogin ()
        {
            string token = GetUserGuestAccessToken ();

            _userService.LoginWithGuestToken (token, (err, guest) => {
                if (err != null) {
                    if (err.statusCode == 404) {
                        DeleteUserGuestAccessToken ();
                        Login ();
                        return;
                    }
                    FatalError (err.message);
                    return;
                }
                LoginCallback (err, guest);
            });
        }

        private void LoginWithAccessToken (string token)
        {
            WindowsManager.ShowLoading (LoadingViewType.SERVER, false, false);
            _userService.LoginWithAccessToken (token, (err, user) => {
                WindowsManager.HideLoading (LoadingViewType.SERVER);
                if (err != null) {
                    ClientErrorManager.OnConfirmQuit ();
                    return;
                }

                LoginCallback (err, user);
            });
        }

        //----------------------------------------------------
        // PLATFORM FLOWS
        //----------------------------------------------------
        private void LoginWithFacebook (Action<string> callback)
        {
            WindowsManager.ShowLoading (LoadingViewType.SERVER, false, false);
            GetFacebookCredentials ((err, token) => {
                WindowsManager.HideLoading (LoadingViewType.SERVER);
                if (err != null) {
                    AppendLoginLog ("Error logging in with facebook");
                    if (err.Contains ("Cancel")) {
                        callback ("Cancel");
                    } else {
                        callback (err);
                        FatalError (err);
                    }
                    return;
                }
                _userService.LoginWithFacebook (token, LoginCallback);
                callback (string.Empty);
            });
        }

        public void GetFacebookCredentials (Action<string, string> callback)
        {
            List<string> permissions = new List<string> () { "public_profile", "email" };
            FB.LogInWithReadPermissions (permissions, (result) => {
                if (!string.IsNullOrEmpty (result.Error)) {                
                    callback (result.Error, null);
                    return;
                }


                if (result.AccessToken == null) {
                    callback ("Cancel", null);
                    return;
                }
                AppendLoginLog ("Facebook Ok!");
                callback (null, result.AccessToken.TokenString);
            });
        }

        public void ConnectFacebookAccount (Action<ResponseError> callback)
        {
            GetFacebookCredentials ((err, token) => {
                if (err != null) {
                    ClientErrorManager.ShowErrorMessage("ID_ERROR_VALIDATING_FACEBOOK");
                    callback (ResponseError.Aborted ());
                    return;
                }
                _userService.ConnectFacebookAccount (token, callback);
            });
        }

        public void GetFacebookFriendsLeaderboard (Action<ResponseError, List<UserLeaderboardInfo>> callback, int attempt = 0)
        {
            if (attempt >= 3) {
                callback (ResponseError.Aborted(), null);
                return;
            }

            Action connectAndRetry = () => {
                ConnectFacebookAccount ((_err) => {
                    GetFacebookFriendsLeaderboard (callback, attempt + 1);
                });
            };

            if (_user.Facebook != null && _user.Facebook.ID != null) {
                _guildService.GetFriendsLeaderboard((err, res) => {
                    if (err != null && err.message == "ID_ERROR_VALIDATING_FACEBOOK") {
                        connectAndRetry ();
                        return;
                    }

                    callback (err, res);
                });
            } else {
                connectAndRetry ();
            }
        }
        
        public static bool offlineConsentSessionValid = false;
        
        void LoginCallback (ResponseError error, User user)
        {
            SetLastGoogleLoginToken ();

            if (error != null) {
                // await for error dialog
                return;
            }

            AppendLoginLog (LocalizationManager.Instance.Localize("ID_SET_1_STEP_4"));
            
            if (offlineConsentSessionValid)
            {
                OnAcceptConsent ();
            }
            else if (user.RequireConsent)
            {
                GameObject go = WindowsManager.Open ("Hail/Windows/ConsentPopupDialogue", UILayer.CRITICAL);
                if (go != null) {
                    ConsentController _consent = go.GetComponent<ConsentController> ();
                    _consent.SetUp(OnAcceptConsent);
				}
            }
            else
            {
                InitializeFB ();

                StartCoroutine (CheckIAB ());
            }
        }

        private void OnAcceptConsent ()
        {
            _userService.GiveConsent ((err) => {
                StartCoroutine (CheckIAB ());
            });
        }

        private IEnumerator CheckIAB ()
        {
            while (!InAppPurchaseManager.Instance._isBillingInitialized) {
                yield return null;
            }

            DownloadGamedata ();
        }

        //----------------------------------------------------
        // END OF LOGIN FLOW
        //----------------------------------------------------

        //----------------------------------------------------
        // GET DATA FLOW
        //----------------------------------------------------
        public static bool welcomeDittyPlayed = false;

        private void DownloadLocdata ()
        {
            AppendLoginLog (LocalizationManager.Instance.Localize("ID_SET_1_STEP_5"));
            WindowsManager.ShowLoading (LoadingViewType.SERVER, false, false);

            LocalizationManager.Instance.LoadLanguage (() => {
                WindowsManager.HideLoading (LoadingViewType.SERVER);
                
                GetInventory ();
                
                // Get quests on game load to set the timer. we do it here because client manager is not available in main menu load.
                Instance.AchievementService.GetAchievements( false, (err,response) =>{
                    if (err!=null) 
                    {
                        return;
                    }

                    Hail.UserQuest latestQuest = Hail.QuestManager.Instance.GetActiveQuest(false);
                    if (latestQuest != null) {
                        Hail.QuestManager.SetQuestProgress(latestQuest.ID, latestQuest.Progress);
                    }
                });

                Instance.GiftService.GetGiftsAndNews( (err, response) => { });
            });
        }

        IEnumerator KickOffDitty()
        {
            if (!welcomeDittyPlayed) {
                welcomeDittyPlayed = true;
            }
            yield return null;
        }

        private void DownloadGamedata ()
        {
            AppendLoginLog (LocalizationManager.Instance.Localize("ID_SET_1_STEP_6"));
            WindowsManager.ShowLoading (LoadingViewType.SERVER, false, false);
            GamedataManager.Instance.DownloadAndParse (_serverGamedata.url, _serverGamedata.hash, _serverGamedata.version, () => {
                WindowsManager.HideLoading (LoadingViewType.SERVER);
                DownloadLocdata ();
            });
        }

        public void DownloadLocalization (string lang, Action callback)
        {
            AppendLoginLog (LocalizationManager.Instance.Localize("ID_SET_1_STEP_7"));

            string baseUrl = _serverGamedata.url.Substring (0, _serverGamedata.url.LastIndexOf ('/'));
            string url = baseUrl + "/loc_" + lang.ToLower () + ".json.gzip";

            WindowsManager.ShowLoading (LoadingViewType.SERVER, false, false);
            GamedataManager.Instance.DownloadAndParseLocalization (url, () => {
                WindowsManager.HideLoading (LoadingViewType.SERVER);
                callback ();
            });
        }

        private void GetOverallProgress ()
        {
            AppendLoginLog (LocalizationManager.Instance.Localize("ID_SET_1_STEP_8"));
            WindowsManager.ShowLoading (LoadingViewType.SERVER, false, false);
        }

        private void GetCharacters ()
        {
            AppendLoginLog (LocalizationManager.Instance.Localize("ID_SET_1_STEP_9"));
            WindowsManager.ShowLoading (LoadingViewType.SERVER, false, false);

            WindowsManager.HideLoading (LoadingViewType.SERVER);
            GetInventory ();
        }

        private void GetInventory ()
        {
            AppendLoginLog (LocalizationManager.Instance.Localize("ID_SET_1_STEP_10"));
            WindowsManager.ShowLoading (LoadingViewType.SERVER, false, false);
            InventoryManager.Instance.GetInventory ((err, inventory) => {
                WindowsManager.HideLoading (LoadingViewType.SERVER);
                if (err != null) {
                    return;
                }
                GetUserSettings ();
            });
        }

        private void GetUserSettings ()
        {
            AppendLoginLog (LocalizationManager.Instance.Localize("ID_SET_1_STEP_12"));
            WindowsManager.ShowLoading (LoadingViewType.SERVER, false, false);

            SettingsManager.Instance.GetSettings ((err, settings) => {
                WindowsManager.ShowLoading (LoadingViewType.SERVER, false, false);
                ProductsManager.Instance.ResetIAPCallback ();
                 
                if (err != null) {
                    return;
                }
                 
                WindowsManager.ShowLoading (LoadingViewType.SERVER, false, false);
                ProductsManager.Instance.GetProductsAndPrismShop ((result, store) => {
                    WindowsManager.HideLoading (LoadingViewType.SERVER);

                    StartHeartbeatCoroutine ();
                    HasClientDataDownloaded = true;

                    // to restore connection after coming from background
                    if (_stat != null && !string.IsNullOrEmpty (_stat.GuildId) && ChatManager.Instance != null) {
                        ChatManager.Instance.Connect (null);
                    }

                    CheckPushRegistration();

                    ProductsManager.Instance.ValidateOldReceipts(()=>
                        {
                        });

                    BootFyber();
                });


            });
        }

        public void CheckPushRegistration ()
        {
            if (SettingsManager.Instance == null) {
                return;
            }
            
            UserSettings settings = SettingsManager.Instance.Settings;
            if (settings != null && settings.FTE != null) {
                if (settings.FTE.Contains ("fte_hub_05") || settings.FTE.Contains ("fte_pushnotifications")) {
                    if (DeviceToken () != User.PushToken) {
                        RegisterPush ((_err) => {
                        });
                    }
                }
            }
        }
        
        private void BootFyber()
        {
			if (!global::UI.FyberUtils.IsFyberEnabled())
			    return;
			
            if (string.IsNullOrEmpty(FYBER_APP_ID))
                return;

            FyberPlugin.Fyber fyberStart = FyberPlugin.Fyber.With(FYBER_APP_ID).WithUserId(User.FyId).WithSecurityToken(FYBER_CLIENT_KEY);
            
            // Manual precaching for some placements should be available
            if (!global::UI.FyberUtils.IsFyberPrecachingEnabled())
                fyberStart.WithManualPrecaching();
            
            _fyberSettings = fyberStart.Start();
        }
        #endregion

        #region Socket Connections
        private void OnConnected (Socket socket, Packet packet, params object[] args)
        {
            ShowDebugError ("Socket: Connected");
            ListenToAllMessages ();
            SocketConnected ();
            GameEventsManager.Instance.BroadcastMessage ("ON_SOCKET_CONNECTED");
        }

        private void SocketConnected ()
        {
            if (Setup.ForceSocketIO && User == null) {
                Login ();
            }
            if (User != null) {
                HeartbeatCall((err,res) =>{
                    return;                
                });

            }
            SetState (ConnectionState.CONNECTED, true);
        }

		private HashSet<string> _receivedMessages = new HashSet<string>();


        void ListenToAllMessages () {
            SetupDefaultMessages ();
			_hailPVPService.OnReconnect ();
			_spectateService.OnReconnect ();
			ChatManager.Instance.OnReconnect ();
        }

        private void OnReconnect (Socket socket, Packet packet, params object[] args)
        {
            ShowDebugError ("Socket: Reconnected");
            ListenToAllMessages ();
        }

        private void OnError (Socket socket, Packet packet, params object[] args)
        {                
            ShowDebugError ("Socket: Error");
            if (args == null || args.Length == 0) {
                return;
            }
            BestHTTP.SocketIO.Error error = args [0] as BestHTTP.SocketIO.Error;
            if (error == null) {
                return;
            }
            switch (error.Code) {
            case SocketIOErrors.User:
                break;
            case SocketIOErrors.Internal:
                HandleSocketIOConnectionError(error);
                break;
            case SocketIOErrors.None:
                break;
            }

        }

        private void HandleSocketIOConnectionError(BestHTTP.SocketIO.Error error)
        {

            int socketReconnectWaitCount = 3;
            try
            {
                socketReconnectWaitCount = GamedataManager.Instance.Gamedata.Constants.GetIntConstant("socket_reconnect_wait_count", 3);
            }
            catch (Exception)
            {
            }

            if (_client.SocketManager.ReconnectAttempts < socketReconnectWaitCount)
            {
                return;
            }
            ClientErrorManager.HandleFatalError("ID_ERROR_CONNECTION_FAILED");
        }

		public void Update()
		{
			if (_client != null && WindowsManager.Instance != null)
			{
				if (_client.GetActiveRequestCount () > 0)
				{
					_requestTimer += Time.unscaledDeltaTime;

					if (_requestTimer >= Client.SLOW_CONNECTION_THRESHOLD)
					{
						if (!_showingSlowConnectionThrobber)
						{
							_showingSlowConnectionThrobber = true;
							WindowsManager.ShowLoading (LoadingViewType.SERVER, false, false);
						}

						if (_requestTimer > 3 && !_slowConnectionTelemetrySent)
						{
							_slowConnectionTelemetrySent = true;
						}
					}
				}
				else
				{
					TryToHideSlowConnectionThrobber();
				}
			}
		}

		private bool _showingSlowConnectionThrobber;
		private bool _slowConnectionTelemetrySent;

		public void TryToHideSlowConnectionThrobber()
		{
			if (_showingSlowConnectionThrobber)
			{
				_showingSlowConnectionThrobber = false;
				WindowsManager.HideLoading(LoadingViewType.SERVER);
			}
		}

        private void OnDisconnected (Socket socket, Packet packet, params object[] args)
        {
            ShowDebugError ("Socket: Disconnected");
            SetState (ConnectionState.DISCONNECTED, true);

            GameEventsManager.Instance.BroadcastMessage ("ON_SOCKET_DISCONNECTED");
        }

        private void OnReconnecting (Socket socket, Packet packet, params object[] args)
        {
            ShowDebugError ("Socket: Reconnecting");
        }

        private void OnReconnectFailed (Socket socket, Packet packet, params object[] args)
        {
            ShowDebugError ("Socket: Reconnect Failed");
            SocketConnect ();
        }

        private void ShowDebugError (string message)
        {
        }

        private bool IsConnected ()
        {
            return _state == ConnectionState.CONNECTED;
        }

        // socket methods
        public void SendMessage (string eventName, params object[] args)
        {

            _client.Socket.Emit (eventName, args);
        }

		public void SendMessageTo(string room, string eventName, params object[] args)
		{
			_client.Socket.Emit (eventName, room, args);
		}

        public void SendMessageCB (string eventName, Action<Socket, Packet, object[]> cb, params object[] args)
        {
            _client.Socket.Emit (eventName, new SocketIOAckCallback (cb), args);
        }

        public void Send(string command, object payload, Action<object> callback)
        {
            _client.Socket.Emit(command, (s, p, ob) => {
                callback(p);
            }, JsonConvert.SerializeObject(payload));
        }

        public void Send(string command, object payload, Action<string, string> callback)
        {
            _client.Socket.Emit(command, (s, p, ob) => {
                string payloadString = p.Payload;
                string[] strs = payloadString.Split(new char[] { ',' }, 2);
                string payloadStr1 = strs[0].Trim(new char[] { '[', '"', ']' }); ;
                string payloadStr2 = strs[1].Trim(new char[] { '[', '"', ']' }); ;

                callback(payloadStr1, payloadStr2);
            }, JsonConvert.SerializeObject(payload));
        }

        public void SendAnalytics (AnalyticsEvent obj)
        {
            if (_client != null) {
				_client.At ("/analytics").Background().Body (obj).Post<BaseResponseWrapper> ((err, res) => { });
            }
        }

        public void RegisterClientEventListener (string eventId, Action<object[]> callback)
        {
            if (!clientEventList.ContainsKey (eventId)) {
                ClientEvent c = new ClientEvent ();
                c.callback = callback;

                clientEventList.Add (eventId, c);
                _client.Socket.On (eventId, ClientEventCallback);
            }
        }

        public void UnRegisterClientEventListener (string eventId)
        {
            if (clientEventList.ContainsKey (eventId)) {
                clientEventList.Remove (eventId);
                _client.Socket.Off (eventId);
            }
        }

        class ClientEvent
        {
            public Action<object[]> callback;
        }

        private void ClientEventCallback (Socket socket, Packet packet, params object[] args)
        {
            if (clientEventList.ContainsKey (packet.EventName)) {
                clientEventList [packet.EventName].callback (args);
            }
        }

        public enum SpeedConnectionStatus
        {
            NORMAL, 
            SLOW, 
            CRITICAL
        }

        void OnStatsUpdate (Socket socket, Packet packet, params object[] args)
        {
        }
        #endregion

        #region Utils
        public class Servers {
            public static string LOCAL = "http://localhost:3000";
            public static string DEV_1 = "https://dev-01.server.example";
            public static string DEV_2 = "https://dev-02.server.example";
            public static string STAGING = "https://staging.server.example";
            public static string LOADTEST = "https://load.server.example";
            public static string PRODUCTION_GREEN = "https://prod-green.server.example";
            public static string PRODUCTION_GREEN_INACTIVE = "https://prod-green-inactive.server.example";
            public static string PRODUCTION_BLUE = "https://prod-blue.server.example";
            public static string PRODUCTION_BLUE_INACTIVE = "https://prod-blue-inactive.server.example";
        }

        #endregion

		#region ISubSystem 

		public IEnumerator AreAllSubsystemsReady ()
		{
			while(true)
			{
				int systemCount = subSystems.Count;
				int connectedCount = 0;

				for(int i = 0; i < systemCount; ++i)
				{
					if(subSystems[i].SubSystemState == ConnectionState.CONNECTED)
					{
						connectedCount++;
					}
				}

				if(connectedCount == systemCount)
					break;
				yield return null;
			}
		}

		public void RegisterSubsystem (ClientListener n)
		{
            string name = n.GetType().Name;

            if (!subSystems.Contains (n)) { 
				subSystems.Add (n);
			}
		}

		public void UnRegisterSubsystem (ClientListener n)
		{
            string name = n.GetType().Name;

            if (subSystems.Contains (n)) {
				subSystems.Remove (n);
			}
		}

        private string GetUserId()
        {
            return EncryptedPlayerPrefs.GetString(BELVAZO_USER_ID_KEY);
        }

        public void SetUserId(string userId)
        {
            EncryptedPlayerPrefs.SetString(BELVAZO_USER_ID_KEY, userId);
            EncryptedPlayerPrefs.Save();
        }

        private string GetAccessToken()
        {
            return EncryptedPlayerPrefs.GetString(BELVAZO_ACCESS_TOKEN_KEY);
        }
        
        private void SetAccessToken(string token)
        {
            EncryptedPlayerPrefs.SetString(BELVAZO_ACCESS_TOKEN_KEY, token);
            EncryptedPlayerPrefs.Save();
        }
        
        private void DeleteAccessToken()
        {
            EncryptedPlayerPrefs.DeleteKey(BELVAZO_ACCESS_TOKEN_KEY);
            EncryptedPlayerPrefs.Save();
        }

        
        private void SetUserGuestAccessToken(string token)
        {
            EncryptedPlayerPrefs.SetString(BELVAZO_GUEST_USER_TOKEN_KEY, token);
            EncryptedPlayerPrefs.Save();
        }

        public void UpgradeUserAccount()
        {
            EncryptedPlayerPrefs.SetString(BELVAZO_GUEST_USER_TOKEN_BACKUP_KEY, GetUserGuestAccessToken());
            EncryptedPlayerPrefs.DeleteKey(BELVAZO_GUEST_USER_TOKEN_KEY);
            EncryptedPlayerPrefs.Save();
        }
        
        private string GetUserGuestAccessToken()
        {
            return EncryptedPlayerPrefs.GetString(BELVAZO_GUEST_USER_TOKEN_KEY);
        }
        
        private void DeleteUserGuestAccessToken()
        {
            EncryptedPlayerPrefs.DeleteKey(BELVAZO_GUEST_USER_TOKEN_KEY);
            EncryptedPlayerPrefs.Save();
        }
        
        private void DeleteAllEncryptedPlayerPrefs()
        {
        }

        public static string _store_access_token = string.Empty;
        public static string _store_user_access_token = string.Empty;

        public void SwitchAccount_StoreTokens()
        {
            _store_access_token = GetAccessToken();
            _store_user_access_token = GetUserGuestAccessToken();
        }
        public void SwitchAccount_RestoreTokens()
        {
            SetAccessToken(_store_access_token);
            SetUserGuestAccessToken(_store_user_access_token);
        }
		#endregion

		#region Error
		private void FatalError(string error)
		{
			ClientErrorManager.HandleFatalError(error);
		}
		#endregion

		public static JsonSerializerSettings JsonDotNetSettings()
		{
			return new JsonSerializerSettings { Converters = new List<JsonConverter> { new SafeIntJsonConverter(), new SafeFloatJsonConverter()} };

		}

		public string Hash256(string body)
		{
			var sha256 = SHA256.Create();
			byte[] hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(body));

			var result = new StringBuilder();
			foreach (var b in hashBytes)
			{
			    result.Append(b.ToString("x2"));
			}
			return result.ToString();
		}
	}
}
