/*
 * Defines the JSON models exchanged for a player account. User carries login credentials,
 * third-party auth tokens and a snapshot of the device and locale. UserStat carries progression,
 * currencies, guild membership and energy timers, and small companion types hold auth, device,
 * settings and tournament-stat data. The credential constructors and login factories fill in their
 * auth data and then call UpdateUserInfo to capture device details; the parameterless constructor
 * does not. UserStat exposes derived views, such as EnergyInfo objects built from its raw recovery
 * times and maxima, and a currency lookup by type code.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using BELNEZA.Keystone;

namespace BELNEZA.Client.Model
{
	/// <summary>
	/// User model is what's being passed around during a user update. All properties must be 'write' compatible. Make sure
	/// security considerations are taken into consideration over the line and in the API to filter.
	/// </summary>
	public class User
	{
		// The unique database ID for the user. Set only by the database.
		[JsonProperty ("_id")]
		public string Id;

		// The user's full name.
		[JsonProperty ("name")]
		public string Name;

		[JsonProperty ("nickname")]
		public string Nickname;

		[JsonProperty ("sel_chr")]
		public string SelectedCharacter;

		// The user's email address is what serves as their handle to log in. Therefore it must be unique.
		[JsonProperty ("email")]
		public string Email;

		// The user's password is what's required upon login.
		[JsonProperty ("password")]
		public string Password;
		
		
		[JsonProperty ("tz")]
		public int TimeZone;
		
		[JsonProperty ("platform")]
		public string Platform;
		
		[JsonProperty ("push_token")]
		public string PushToken;
		
		[JsonProperty ("require_consent")]
		public bool RequireConsent = false;

		[JsonProperty ("lang")]
		public string Language;

		[JsonProperty ("country")]
		public string Country;

		[JsonProperty ("tags")]
		public List<string> Tags;

		[JsonProperty ("facebook")]
		public UserAuthService Facebook;

		[JsonProperty ("gamecenter")]
		public UserAuthService GameCenter;

		[JsonProperty ("google")]
		public UserAuthService Google;

		[JsonProperty ("device_config")]
		public DeviceConfig DeviceConfig;

		[JsonProperty ("guest")]
		public bool Guest;

		[JsonProperty ("created_at")]
		public int CreatedAt;

		[JsonProperty ("fy_id")]
		public string FyId;

		[JsonProperty ("last_login_claimed")]
		public int LastLoginRewardClaimed;

		[JsonProperty("monthly_logins")]
		public int MonthlyLogins;

		[JsonProperty ("shash")]
		public string ShortHash;

		[JsonProperty ("push_reward")]
		public bool  PushRewarded;

		[JsonProperty ("last_login")]
		public int  LastLogin;

		/// <summary>
		/// Stays 0 unless UpdateUserInfo sets it to 7 while Setup.ServerDebugSlowAndErrorsEnabled
		/// is on.
		/// </summary>
		public int _expireTokenMin;

		/// <summary>
		/// JsonIgnore keeps the guest access token given to the string constructor out of the
		/// serialized user.
		/// </summary>
		[JsonIgnore]
		public string GuestToken;

		public Service.GameCenterInfo _gcInfo;
			
		public string _gpToken;

		public User()
		{
			
		}

		public User(string email, string password)
		{
			this.Email = email;
			this.Password = password;
			UpdateUserInfo();
		}
		
		public User(string accessToken)
		{
			this.GuestToken = accessToken;
			UpdateUserInfo();
		}

		/// <summary>
		/// Returns the part before the first '#', so "Name#1234" becomes "Name" and a nickname
		/// without '#' comes back whole; null or empty input is returned unchanged.
		/// </summary>
		public static string GetDisplayName(string nickname)
		{
			if (!string.IsNullOrEmpty(nickname))
			{
				string[] splittedFullname = nickname.Split('#');
				if (splittedFullname.Length > 0)
				{
					nickname = splittedFullname[0];
				}
			}
			return nickname;
		}

		/// <summary>
		/// Snapshots time zone, platform, push token, locale, country and hardware into this user,
		/// replacing any earlier DeviceConfig with a new one. The hour offset is cast to int, which
		/// truncates toward zero: a +5:30 zone gives 5 and a -3:30 zone gives -3.
		/// DeviceConfig.Pixels is not set here and stays 0.
		/// </summary>
		protected void UpdateUserInfo()
		{
			this.TimeZone = (int) System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalHours;
			this.Platform = ClientManager.Instance.Platform();
			this.PushToken = ClientManager.Instance.DeviceToken();
			this.Language = LocalizationManager.Locale;
			this.Country = LocalizationManager.Instance.GetCountryCode();
			
			this.DeviceConfig = new DeviceConfig();
			this.DeviceConfig.Model = SystemInfo.deviceModel;
			this.DeviceConfig.OS = Utils.GetOperatingSystem();
			this.DeviceConfig.Ram = SystemInfo.systemMemorySize;
			this.DeviceConfig.GPU = SystemInfo.graphicsDeviceName;
			this.DeviceConfig.CPU = SystemInfo.processorType;
			
			if (Setup.ServerDebugSlowAndErrorsEnabled)
				_expireTokenMin = 7;
		}

		/// <summary>
		/// Each login factory starts from the parameterless constructor, attaches its provider
		/// credential (GuestUser attaches none) and then calls UpdateUserInfo.
		/// </summary>
		public static User FacebookLogin(string accessToken)
		{
			User user = new User();
			user.Facebook = new UserAuthService();
			user.Facebook.Token = accessToken;
			user.UpdateUserInfo();
			return user;
		}

		public static User GameCenterLogin(Service.GameCenterInfo info)
		{
			User user = new User();
			user._gcInfo = info;
			user.UpdateUserInfo();
			return user;
		}

		public static User GooglePlayLogin(string token, string name)
		{
			User user = new User();
			user._gpToken = token;
			user.UpdateUserInfo();
			return user;
		}

		public static User GuestUser()
		{
			User user = new User();
			user.UpdateUserInfo();
			return user;
		}
	}

	public class UserAuthService
	{
		// The service id
		[JsonProperty ("id")]
		public string ID;
		
		[JsonProperty ("token")]
		public string Token;
	}

	public class DeviceConfig
	{
		[JsonProperty ("model")]
		public string Model;

		[JsonProperty ("gpu")]
		public string GPU;

		[JsonProperty ("cpu")]
		public string CPU;

		[JsonProperty ("os")]
		public string OS;

		[JsonProperty ("ram")]
		public int Ram;

		[JsonProperty ("pixels")]
		public int Pixels;
	}
					
	public class UserSettings
	{
		[JsonProperty ("lang")]
		public string Language;

		[JsonProperty ("fte")]
		public List<string> FTE;

		[JsonProperty ("rate")]
		public bool RateMyAppComplete;

		/// <summary>
		/// Starts as a new Options with every volume at 1, which remains when the JSON omits the
		/// key.
		/// </summary>
		[JsonProperty ("options")]
		public Options Options = new Options();
	}

	public class Options
	{
		[JsonProperty ("music")]
		public float musicVol = 1;

		[JsonProperty ("sfx")]
		public float sfxVol = 1;

		[JsonProperty ("ambience")]
		public float ambienceVol = 1;
	}

	#region UserStat

	/// <summary>
	/// UserStat is a model class that represents user stats from the UserStat collection.
	/// </summary>
	public class UserStat
	{
		/// <summary>
		/// Numeric stats are SafeInt values handled by SafeIntJsonConverter; fields with
		/// initializers keep those values when the JSON omits the key.
		/// </summary>
		[JsonProperty ("level")]
		[JsonConverter (typeof (SafeIntJsonConverter))]
		public SafeInt Level;

		[JsonProperty ("xp")]
		[JsonConverter (typeof (SafeIntJsonConverter))]
		public SafeInt XP;
		
		[JsonProperty ("soft")]
		[JsonConverter (typeof (SafeIntJsonConverter))]
		public SafeInt SoftCurrency = 0;
		
		[JsonProperty ("premium")]
		[JsonConverter (typeof (SafeIntJsonConverter))]
		public SafeInt PremiumCurrency = 0;

		[JsonProperty ("iap")]
		[JsonConverter (typeof (SafeIntJsonConverter))]
		public SafeInt IAPCurrency = 0;

		[JsonProperty ("prism")]
		[JsonConverter (typeof (SafeIntJsonConverter))]
		public SafeInt PrismCurrency;

		[JsonProperty ("v_pts")]
		[JsonConverter (typeof (SafeIntJsonConverter))]
		public SafeInt VIPPoints;
		
		/// <summary>
		/// The recover values are the time at which the pool is full again; EnergyInfo.TimeLeft
		/// subtracts the current UTC time from them.
		/// </summary>
		[JsonProperty ("energy_pvp_recover")]
		public double _pvpRecover;
		
		[JsonProperty ("energy_pvp_max")]
		[JsonConverter (typeof (SafeIntJsonConverter))]
		public SafeInt _pvpMax;
		
		[JsonProperty ("energy_pve_recover")]
		public double _pveRecover;
		
		[JsonProperty ("energy_pve_max")]
		[JsonConverter (typeof (SafeIntJsonConverter))]
		public SafeInt _pveMax;

		
		[JsonProperty ("guild_id")]
		public string GuildId;
		
		[JsonProperty ("guild_name")]
		public string GuildName;
		
		[JsonProperty ("guild_icon")]
		public string GuildIcon;
		
		[JsonProperty ("guild_status")]
		public int _guildUserStatus;

		[JsonProperty ("guild_level")]
		[JsonConverter (typeof (SafeIntJsonConverter))]
		public SafeInt GuildLevel = 1;

		[JsonProperty ("guild_join")]
		public int GuildJoinAtSeconds;
		
		[JsonProperty ("total_wins")]
		[JsonConverter (typeof (SafeIntJsonConverter))]
		public SafeInt TotalWins = 0;

		[JsonProperty ("total_three_stars_wins")]
		[JsonConverter (typeof (SafeIntJsonConverter))]
		public SafeInt TotalThreeStarWins = 0;
		
		[JsonProperty ("trophies")]
		[JsonConverter (typeof (SafeIntJsonConverter))]
		public SafeInt Trophies = 1;
		
		[JsonProperty ("donations")]
		[JsonConverter (typeof (SafeIntJsonConverter))]
		public SafeInt Donations = 1;
		
		[JsonProperty ("league")]
		[JsonConverter (typeof (SafeIntJsonConverter))]
		public SafeInt League = 1;
		
		[JsonProperty ("highest_league")]
		[JsonConverter (typeof (SafeIntJsonConverter))]
		public SafeInt HighestLeague = 0;
		
		[JsonProperty ("pve_energy_extra")]
		[JsonConverter (typeof (SafeIntJsonConverter))]
		public SafeInt _pveEnergyExtra = 0;
		
		[JsonProperty ("last_iap")]
		[JsonConverter (typeof (SafeIntJsonConverter))]
		public SafeInt LastIAP = 0;

		[JsonProperty ("pvp_season")]
		[JsonConverter (typeof (SafeIntJsonConverter))]
		public SafeInt PVPSeason;

		[JsonProperty ("pvp_streak")]
		[JsonConverter (typeof (SafeIntJsonConverter))]
		public SafeInt PVPStreak = 0;

		[JsonProperty ("tournament_stats")]
		public TournamentStats TournamentStats;


		/// <summary>
		/// Copies only the fields named in the initializer. Energy timers and maxima, extra PvE
		/// energy, PVPSeason, TotalThreeStarWins, GuildJoinAtSeconds and TournamentStats keep their
		/// initializer defaults in the clone. A null source throws NullReferenceException.
		/// </summary>
		public static UserStat Clone(UserStat source)
		{
			var clone = new UserStat
			{
				Level = source.Level,
				XP = source.XP,
				SoftCurrency = source.SoftCurrency,
				PremiumCurrency = source.PremiumCurrency,
				IAPCurrency = source.IAPCurrency,
				PrismCurrency = source.PrismCurrency,
				VIPPoints = source.VIPPoints,

				GuildId = source.GuildId,
				GuildName = source.GuildName,
				GuildIcon = source.GuildIcon,
				_guildUserStatus = source._guildUserStatus,
				GuildLevel = source.GuildLevel,
				
				TotalWins = source.TotalWins,
				Trophies = source.Trophies,
				Donations = source.Donations,
				League = source.League,
				HighestLeague = source.HighestLeague,
				LastIAP = source.LastIAP,
				PVPStreak = source.PVPStreak
			};

			return clone;
		}

		/// <summary>
		/// Negative PVPStreak values read as 0, so -3 reports 0 while 4 reports 4.
		/// </summary>
		public int WinStreak
		{
			get
			{
				if (PVPStreak < 0)
					return 0;
				else
					return (int)PVPStreak;
			}
		}

		/// <summary>
		/// A new EnergyInfo is built on each read, so its figures follow the clock at call time.
		/// PvP gets no extra energy, while PVE passes _pveEnergyExtra.
		/// </summary>
		public EnergyInfo PVP
		{
			get
			{
				return new EnergyInfo(_pvpRecover, _pvpMax, 0);
			}
		}
		
		public EnergyInfo PVE
		{
			get
			{
				return new EnergyInfo(_pveRecover, _pveMax, _pveEnergyExtra);
			}
		}
		
		public GuildUserStatus GuildUserStatus
		{
			get { return (GuildUserStatus)_guildUserStatus; }
		}

		#region Currency Getters
		/// <summary>
		/// Sum of both premium balances, e.g. 40 premium plus 60 IAP gives 100.
		/// </summary>
		public int TotalPremiumCurrency
		{
			get { return PremiumCurrency + IAPCurrency; }
		}
		
		/// <summary>
		/// Matches the type code against each Consumables.Types member's GetHashCode. HardCurrency
		/// returns the combined premium total, and any other code returns 0.
		/// </summary>
		public int GetCurrency(int currencyType)
		{
			if(currencyType == Consumables.Types.SoftCurrency.GetHashCode())
			{
				return SoftCurrency;
			}
			else if (currencyType == Consumables.Types.HardCurrency.GetHashCode())
			{
				return TotalPremiumCurrency;
			}
			else if (currencyType == Consumables.Types.PrismCurrency.GetHashCode())
			{
				return PrismCurrency;
			}
			else
			{
				return 0;
			}
		}
		#endregion
	}

	/// <summary>
	/// Read-only view of one energy pool; every count is derived on demand from the recovery time
	/// and the current UTC time.
	/// </summary>
	public class EnergyInfo
	{
		private double _recover;
		private int _max;
		private int _extra;
		
		public EnergyInfo(double recover, int max, int extra)
		{
			_recover = recover;
			_max = max;
			_extra = extra;
		}

		public int EnergyLeft()
		{
			return FreeEnergyAvailable() + _extra;
		}
		
		/// <summary>
		/// Each RecoverSeconds still to wait is one point short of _max. With _max 5, a 10-minute
		/// recovery (600 seconds) and 1500 seconds left, 1500/600 = 2.5 and floor(5 - 2.5) = 2.
		/// Once the recovery time has passed, _max is returned.
		/// </summary>
		public int FreeEnergyAvailable()
		{
			double timeLeft = TimeLeft();
			if (timeLeft <= 0)
				return _max;
			
			double plusEnergy = timeLeft / RecoverSeconds();
			return Mathf.FloorToInt((float)(_max - plusEnergy));
		}
		
		public double TimeLeft()
		{
			return _recover - ClientManager.Instance.GetUTCTime();
		}
		
		/// <summary>
		/// Converts the gamedata recovery minutes to seconds, e.g. 10 minutes gives 600.
		/// </summary>
		public double RecoverSeconds()
		{
			return (0 + GamedataManager.Instance.Gamedata.Constants.GetEnergyRecoverMinutes()) * 60;
		}

		/// <summary>
		/// Returns 0 when EnergyLeft, extra energy included, already reaches _max. Otherwise it
		/// returns the remainder of TimeLeft over one recovery period, so 1500 seconds left at 600
		/// per point gives 300.
		/// </summary>
		public double GetTimeForNextEnergyPoint()
		{
			int energyLeft = EnergyLeft();
			if (energyLeft >= _max)
				return 0;
			return TimeLeft() % RecoverSeconds();
		}
		
		public int MaxEnergy()
		{
			return _max;
		}
	}

	#endregion

	/// <summary>
	/// Wins and Entries stay -1 when the JSON omits them, which differs from a received count of 0.
	/// </summary>
	public class TournamentStats
	{
		[JsonProperty ("wins")]
		public int Wins = -1;

		[JsonProperty ("entries")]
		public int Entries = -1;

	}
}
