/*
 * Shows the guild tab of the main hub: depending on the static CurrentGuild, it loads either the
 * guild view or the no-guild view. CurrentGuild is refreshed from the server by GetGuildInfo.
 * Requests are throttled to one per 60 seconds, unless a guild-change event or the one-second
 * timer sets _shouldCallServer. The guild id, level and XP are stored per user in PlayerPrefs.
 * OnTabDidBecomeActive compares the live values against those stored values to open the level-up
 * popup or broadcast an XP-gained tooltip, then stores the new values. Leaving or disabling the
 * tab stores the XP again, so the next comparison starts from it.
 */
using UnityEngine;
using BELNEZA.Keystone.UI;
using BELNEZA.Client;
using BELNEZA.Client.Service;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone;
using BELNEZA.Events;
using System;
using System.Collections;
using BELNEZA.Client.Model;
using UI;
using System.Collections.Generic;
using BELNEZA.Keystone.Services;

namespace Hail.UI {

	public class GuildTabController : TabViewCell 
	{		
		/// <summary>
		/// Shared by every instance and by the static helpers; null means no guild. Each successful
		/// reply in GetGuildInfo replaces it.
		/// </summary>
		public static Guild CurrentGuild;

		/// <summary>
		/// The user id is appended to each key, so every account on the device keeps its own stored
		/// guild id, level and XP.
		/// </summary>
		private const string PLAYER_PREFS_PREVIOUS_GUILD_KEY = "PLAYER_PREFS_PREVIOUS_GUILD_KEY";
		private const string PLAYER_PREFS_PREVIOUS_GUILD_LEVEL_KEY = "PLAYER_PREFS_PREVIOUS_GUILD_LEVEL_KEY";
		private const string PLAYER_PREFS_PREVIOUS_GUILD_XP_KEY = "PLAYER_PREFS_PREVIOUS_GUILD_XP_KEY";

		private const string BASE_GUILD_TAB = "Hail/2.0_MainHub/Guilds/MainHubTab_Guilds";
		private const string NO_GUILD_VIEW = "Hail/2.0_MainHub/Guilds/MainHubTab_NoGuilds";
		private const string CONTENT_FADE_IN_ANIM = "CanvasFadeIn";

		/// <summary>
		/// Throttle interval, used both by the one-second timer and by the elapsed-time check in
		/// GetGuildInfo.
		/// </summary>
		private float _callFrequencySeconds = 60;
		private WaitForSeconds _oneSecond = new WaitForSeconds(1);
		/// <summary>
		/// Starts true, so the first activation always asks the server.
		/// </summary>
		private bool _shouldCallServer = true;
		private float _lastCallTime;

		private GameObject _guildViewObject;
		private UnityEngine.Animation _contentAnim;

		public GuildTabController()
		{}

		public static int GetGuildXp()
		{
			if(CurrentGuild != null)
			{
				return CurrentGuild.Xp;
			}

			return 0;
		}

		/// <summary>
		/// Nothing is fetched until the alert's confirm button is pressed. On success,
		/// ON_GUILD_PLAYER_GUILD_CHANGE is broadcast, which OnPlayerGuildChanged uses to force a
		/// refetch. On error, only the loading view is hidden.
		/// </summary>
		public static void GetStatsAndReloadGuilds()
		{
			Action onConfirmationButtonClicked = delegate()
			{
				WindowsManager.ShowLoading(LoadingViewType.SERVER, true, false );

				ClientManager.Instance.UserService.GetUserStat(delegate (ResponseError err)
				{
					WindowsManager.HideLoading(LoadingViewType.SERVER);

					if(err != null)
					{
						return;
					}

					GameEventsManager.Instance.BroadcastMessage(GameEvents.ON_GUILD_PLAYER_GUILD_CHANGE);
				});
			};
			
			Alert.Show(new Alert.Config
			           {
				Title = LocalizationManager.Instance.Localize("ID_GUILD_HAS_BEEN_UPDATED_TITLE"),
				Message = LocalizationManager.Instance.Localize("ID_GUILD_HAS_BEEN_UPDATED_MESSAGE"),
				UILayer = UILayer.POPUP,
				ButtonInfo = new List<string>{ LocalizationManager.Instance.Localize("ID_BUTTON_CONFIRM")},
				WindowActions = new List<Action>{onConfirmationButtonClicked}
			});
		}

		public static void Preload()
		{
			UIPrefabsManager.LoadAsync( BASE_GUILD_TAB );
			UIPrefabsManager.LoadAsync( NO_GUILD_VIEW );
		}

		/// <summary>
		/// Runs before any reply and picks the prefab from whatever CurrentGuild already holds; the
		/// return value is not kept. When the Chat hub screen is locked, nothing is loaded.
		/// </summary>
		public void Start()
		{
			if(MainHubTabLockedController.IsScreenLocked (MainHubController.HubScreens.Chat))
			{
				return;
			}

			if(CurrentGuild == null)
			{
				UIPrefabsManager.Load(NO_GUILD_VIEW);
			}
			else
			{
				UIPrefabsManager.Load(BASE_GUILD_TAB);
			}
		}

		public override void OnTabWillBecomeActive()
		{
			base.OnTabWillBecomeActive ();

			if(MainHubTabLockedController.IsScreenLocked (MainHubController.HubScreens.Chat))
			{
				return;
			}
			
			GameEventsManager.Instance.RegisterListener(GameEvents.ON_GUILD_LEVEL_UP, OnGuildLevelUp);

			GetGuildInfo();
		}

		public override void OnTabWillBecomeInactive()
		{	
			GameEventsManager.Instance.UnregisterListener(GameEvents.ON_GUILD_LEVEL_UP, OnGuildLevelUp);

			// Saves the XP on leaving, so the next OnTabDidBecomeActive can detect XP gained while
			// away.
			StoreUserPreviousGuildXp();
		}
		
		public override void OnTabDidBecomeActive()
		{
			base.OnTabDidBecomeActive ();

			GameEventsManager.Instance.BroadcastMessage(GameEvents.ON_GUILD_TAB_BECAME_ACTIVE);

			// The previous level is taken as one below the current user-stat level, not the stored
			// one. For example, stored 3 and now 5 opens the popup with 4 as the previous level.
			if(GuildLeveledUp())
			{
				int previousLevel = (int)(ServiceLocator.Get<IUserStatProvider>().UserStat.GuildLevel - 1);
				OnGuildLevelUp(previousLevel);
			}
			else
			{
				// No away-XP tooltip after moving to a different guild, because the stored id then
				// no longer matches.
				if(CurrentGuild != null && GetUserPreviousGuildId().Equals(CurrentGuild.ID))
				{
					int currentXp = CurrentGuild.Xp;
					int previousXp = GetUserPreviousGuildXP();
					if(currentXp > previousXp)
					{
						GuildExperienceBarTooltip.Config tooltipConfig = new GuildExperienceBarTooltip.Config();
						tooltipConfig.CurrentLevel = CurrentGuild.Level;
						tooltipConfig.PreviousXp = previousXp;
						tooltipConfig.CurrentXp = currentXp;
						// The requirement is for the next level. When no row exists for Level + 1,
						// -1 is sent instead.
						GuildExperienceData xpData = GamedataProvider.Gamedata.GuildExperience.FindByLevel(CurrentGuild.Level + 1);
						if(xpData != null)
						{
							tooltipConfig.CurrentRequired = xpData.ExpRequired;
						}
						else
						{
							tooltipConfig.CurrentRequired = -1;
						}

						GameEventsManager.Instance.BroadcastMessage(GameEvents.ON_GUILD_XP_UPDATED_WHILE_AWAY, tooltipConfig);
					}
				}
				
				// Stored after the comparison, so the next activation compares against the values
				// seen now.
				StoreUserGuildInfo();
			}
		}

		void OnEnable()
		{
			if(MainHubTabLockedController.IsScreenLocked (MainHubController.HubScreens.Chat))
			{
				return;
			}

			GameEventsManager.Instance.RegisterListener(GameEvents.ON_GUILD_PLAYER_GUILD_CHANGE, OnPlayerGuildChanged);
			GameEventsManager.Instance.RegisterListener(GameEvents.ON_GUILD_LEVEL_UP, OnGuildLevelUp);
			StopCoroutine(TimerRoutine());
			StartCoroutine(TimerRoutine());
		}

		void OnDisable()
		{
			GameEventsManager.Instance.UnregisterListener(GameEvents.ON_GUILD_PLAYER_GUILD_CHANGE, OnPlayerGuildChanged);
			GameEventsManager.Instance.UnregisterListener(GameEvents.ON_GUILD_LEVEL_UP, OnGuildLevelUp);
			StopCoroutine(TimerRoutine());

			StoreUserPreviousGuildXp();
		}

		/// <summary>
		/// Sets the flag every 60 seconds (at 60, 120 and so on) without calling the server itself;
		/// the next GetGuildInfo call does that.
		/// </summary>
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

		/// <summary>
		/// Sets the flag, so this request bypasses the 60-second throttle.
		/// </summary>
		private void OnPlayerGuildChanged()
		{
			_shouldCallServer = true;
			GetGuildInfo();
		}

		private void GetGuildInfo()
		{
			// _lastCallTime starts at 0, and realtimeSinceStartup ignores time scale.
			if (Time.realtimeSinceStartup - _lastCallTime >= _callFrequencySeconds)
			{
				_shouldCallServer = true;
			}

			if (!_shouldCallServer)
			{
				return;
			}

			// The old view is destroyed before the request, so the tab stays empty until the reply
			// arrives; on error it stays empty until the next activation asks again.
			if(_guildViewObject != null)
			{
				GameObject.Destroy(_guildViewObject);
			}

			// Cleared and timestamped before the request, so activations while a reply is pending,
			// or within 60 seconds of it, send no second request.
			_shouldCallServer = false;
			_lastCallTime = Time.realtimeSinceStartup;
			ClientManager.Instance.GuildService.GetUserGuildInfo(
            delegate(ResponseError err, GuildInfoResponse res)
            {             
				if (err != null)
				{
					// Restores the flag, so the next activation retries at once.
					_shouldCallServer = true;
					return;
				}

				// A higher level in the reply opens the level-up screen with the level held
				// before this reply.
				bool leveledUp = CurrentGuild != null && res != null && res.Guild != null && res.Guild.Level > CurrentGuild.Level;
				// For example, cached level 4 and reply level 5 opens the popup with 4.
				int previousLevel = leveledUp ? CurrentGuild.Level : 0;

				// Cleared first, so a reply without a guild leaves CurrentGuild null and the
				// no-guild view is built.
				CurrentGuild = null;

				if(res != null && res.Guild != null)
				{
					CurrentGuild = res.Guild;
				}

				if(leveledUp)
				{
					OnGuildLevelUp((object)previousLevel);
				}

				SetUpGuildView();
			});
		}

		/// <summary>
		/// Builds the view for CurrentGuild and parents it as the tab's first child, so it sits
		/// before the tab's other children in the hierarchy.
		/// </summary>
		private void SetUpGuildView()
		{
			if (CurrentGuild != null)
			{
				_guildViewObject = UIPrefabsManager.Load<GameObject> (BASE_GUILD_TAB);
				GameObject guildInfoGroup = Utils.FindGameObject ("GuildInfoGroup", _guildViewObject, true, false);
				GuildInfoPopupController guildInfoController = null;

				_contentAnim = _guildViewObject.GetComponent<UnityEngine.Animation> ();
				if (_contentAnim != null) {
					// Sampling at time 0 holds the content at the start of the fade. It only plays
					// once the guild achievements arrive; when that request errors, Play is not
					// reached.
					_contentAnim.SampleAtTime (CONTENT_FADE_IN_ANIM, 0f);
				}

				if (guildInfoGroup != null) {
					guildInfoController = guildInfoGroup.GetComponent<GuildInfoPopupController> ();
				}

				if (guildInfoController != null) {
					guildInfoController.Init (CurrentGuild);

					ClientManager.Instance.AchievementService.GetAchievements (isGuild: true, callback: delegate(ResponseError achErr, AchievementsQuestsResponse achRes) {
						if (achErr != null) {
							return;
						}

						GameEventsManager.Instance.BroadcastMessage (GameEvents.ON_CURRENT_GUILD_UPDATED);

						if (_contentAnim != null) {
							_contentAnim.Play (CONTENT_FADE_IN_ANIM);
						}
					});
				}
			}
			else
			{
				// Chat notifications are cleared whenever the no-guild view is shown.
				NotificationsManager.Instance.RemoveAllNotifications(NotificationType.CHAT);
				_guildViewObject = UIPrefabsManager.Load<GameObject>(NO_GUILD_VIEW);
			}
			
			_guildViewObject.transform.SetParent(transform, false);
			_guildViewObject.transform.SetAsFirstSibling();
		}
		
		/// <summary>
		/// The payload must be a boxed int previous level; both the event and the direct calls pass
		/// one. StoreUserGuildInfo runs first, so GuildLeveledUp no longer reports the same level
		/// on the next activation.
		/// </summary>
		private void OnGuildLevelUp(object payload)
		{
			StoreUserGuildInfo();

			int guildPreviousLevel = (int)payload;
			GuildLevelUpScreenController guildLevelUpController = WindowsManager.Open<GuildLevelUpScreenController>(GuildLevelUpScreenController.PREFAB, UILayer.POPUP, false);
			guildLevelUpController.Init(CurrentGuild, guildPreviousLevel);
		}

		/// <summary>
		/// True only when the user has a guild, it equals the stored guild id, and its level is
		/// above the stored level. With nothing stored, the id is empty and the result is false.
		/// </summary>
		public static bool GuildLeveledUp()
		{	
			UserStat userStat = ServiceLocator.Get<IUserStatProvider>().UserStat;
			if(!string.IsNullOrEmpty(userStat.GuildId) && 
			   userStat.GuildId.Equals(GetUserPreviousGuildId()) && 
			   (int)userStat.GuildLevel > GetUserPreviousGuildLevel())
			{
				return true;
			}

			return false;
		}
		
		/// <summary>
		/// Returns an empty string when there is no user or no value stored.
		/// </summary>
		public static string GetUserPreviousGuildId()
		{
			if(ServiceLocator.Get<IUserProvider>().User != null)
			{
				string key = PLAYER_PREFS_PREVIOUS_GUILD_KEY + ServiceLocator.Get<IUserProvider>().User.Id;

				if(PlayerPrefs.HasKey(key))
				{
					return PlayerPrefs.GetString(key);
				}
			}

			return string.Empty;
		}

		public static int GetUserPreviousGuildLevel()
		{
			string key = PLAYER_PREFS_PREVIOUS_GUILD_LEVEL_KEY + ServiceLocator.Get<IUserProvider>().User.Id;

			if(PlayerPrefs.HasKey(key))
			{
				return PlayerPrefs.GetInt(key);
			}

			return 0;
		}

		public static int GetUserPreviousGuildXP()
		{
			string key = PLAYER_PREFS_PREVIOUS_GUILD_XP_KEY + ServiceLocator.Get<IUserProvider>().User.Id;
			
			if(PlayerPrefs.HasKey(key))
			{
				return PlayerPrefs.GetInt(key);
			}
			
			return 0;
		}

		/// <summary>
		/// Writes the guild id and level from the user stats and the XP from CurrentGuild. Writes
		/// nothing when the user or the user stats are null.
		/// </summary>
		public static void StoreUserGuildInfo()
		{
			if(ServiceLocator.Get<IUserProvider>().User != null && ServiceLocator.Get<IUserStatProvider>().UserStat != null)
			{
				string userId = ServiceLocator.Get<IUserProvider>().User.Id;

				PlayerPrefs.SetString(PLAYER_PREFS_PREVIOUS_GUILD_KEY + userId, ServiceLocator.Get<IUserStatProvider>().UserStat.GuildId);
				PlayerPrefs.SetInt(PLAYER_PREFS_PREVIOUS_GUILD_LEVEL_KEY + userId, (int)ServiceLocator.Get<IUserStatProvider>().UserStat.GuildLevel);
				StoreUserPreviousGuildXp();
			}
		}

		/// <summary>
		/// XP is only written while a guild is loaded, so leaving with no guild keeps the last
		/// stored XP.
		/// </summary>
		public static void StoreUserPreviousGuildXp()
		{
			if(CurrentGuild != null && ServiceLocator.Get<IUserProvider>().User != null)
			{
				PlayerPrefs.SetInt(PLAYER_PREFS_PREVIOUS_GUILD_XP_KEY + ServiceLocator.Get<IUserProvider>().User.Id, CurrentGuild.Xp);
			}
		}
	}
}
