/*
 * Runs a booted client from its hub through news, mail, the daily login reward, quests, profiles,
 * settings, popup dimming, card and player level-ups and the rate-the-app prompt, checking both
 * the UI and what the server returns. xUnit builds a new MailTests instance for each test, so each
 * test gets its own veteran device booted until the daily login popup shows, and starts from that
 * popup. Pump is given a condition and returns whether it came true, and Pump(() => false, n) is
 * used only to let time pass. Call turns a callback API into a result whose res and err are
 * checked. MailSeasonTests runs on a server started with SEASON_SECONDS, so a season can end
 * during the test.
 */
using System.Diagnostics;
using System.Linq;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using Hail.UI;
using UnityEngine;
using Xunit;
using static Hail.Tests.ServerFixture;

namespace Hail.Tests
{
	/// <summary>News, mail, the daily reward, quests, profiles, settings, level-ups and rating the app, from the hub of a started client.</summary>
	[Collection("Engine")]
	public class MailTests : IClassFixture<ServerFixture>
	{
		private readonly ServerFixture _server;
		/// <summary>
		/// The device booted for this instance; the settings test boots it a second time to read
		/// back the options it stored.
		/// </summary>
		private readonly string _device;

		public MailTests(ServerFixture server)
		{
			_server = server;
			// The random six-character suffix keeps each instance's veteran distinct on the shared
			// server.
			_device = StartTests.DeviceWithVeteran(server.Url, "Mailer" + System.Guid.NewGuid().ToString("N").Substring(0, 6));
			StartTests.Boot(server.Url, _device);
			// Every test relies on this popup showing first; Show() output becomes the failure
			// message.
			Assert.True(StartTests.Shows("[POPUP] Hail/13.0_DailyLogin/13.0_DailyLogin", 60), HailHost.Program.Show());
		}

		/// <summary>
		/// Reads ClientManager.Instance on each access, so it follows the new instance after a
		/// reboot.
		/// </summary>
		private static UserStat Stat { get { return ClientManager.Instance.UserStat; } }

		/// <summary>Closes the daily login popup; the login chain then shows the news that came since the last login.</summary>
		private static void ToTheNews()
		{
			StartTests.Click("13.0_DailyLogin/Close");
			Assert.True(StartTests.Shows("tab: News"), HailHost.Program.Show());
		}

		private static T Open<T>() where T : Component
		{
			T found = null;
			// The assignment inside the condition lets one poll both wait for the component and
			// hand it back; the test fails if none appears.
			Assert.True(Pump(() => (found = Object.FindObjectOfType<T>()) != null), HailHost.Program.Show());
			return found;
		}

		[Fact]
		public void News_APostIsRead_AndItsLinkGoesToTheLoadoutTab_TheStoreLinkToTheStore()
		{
			ToTheNews();
			Assert.True(StartTests.Shows("Build your deck"));

			NewsCellController[] cells = Object.FindObjectsOfType<NewsCellController>();
			// First throws if no cell has that text, so the Shows check just above has to pass
			// first.
			NewsCellController decks = cells.First(c => c.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Any(t => t.text == "Build your deck"));
			UnityEngine.Headless.Pointer.Click(decks.gameObject);
			Assert.True(StartTests.Shows("Mix cheap and strong cards"), HailHost.Program.Show());
			StartTests.Click("Post/Link");
			Assert.True(StartTests.Shows("tab: MainHubTab_loadout"), HailHost.Program.Show());

			// After the link has moved to the loadout tab, this reopens the latest post so the
			// second link can be tried.
			MessagingPopupController.AutoOpenLatestNewsPost(null);
			Assert.True(Pump(() => StartTests.Shows("Mix cheap and strong cards")), HailHost.Program.Show());
			StartTests.Click("Post/Back");
			NewsCellController store = null;
			// Polled because the cell list is built again after Back.
			Assert.True(Pump(() => (store = Object.FindObjectsOfType<NewsCellController>().FirstOrDefault(c => c.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Any(t => t.text == "New in the store"))) != null));
			UnityEngine.Headless.Pointer.Click(store.gameObject);
			Assert.True(StartTests.Shows("tab: MainHubTab_rewards"), HailHost.Program.Show());
		}

		[Fact]
		public void Mailbox_AGiftLetterIsReadAndClaimed_ItsItemsArrive()
		{
			ToTheNews();
			// Baselines are taken first so the checks hold whatever the veteran already owns.
			int soft = Stat.SoftCurrency, knights = CardManager.Instance.GetUserCardById("card_knight").Accumulated;

			StartTests.Click("TabButtons/Inbox");
			MailboxCellController welcome = null;
			Assert.True(Pump(() => (welcome = Object.FindObjectsOfType<MailboxCellController>().FirstOrDefault(c => c.SubjectLabel.text == "Welcome, commander")) != null), HailHost.Program.Show());
			UnityEngine.Headless.Pointer.Click(welcome.gameObject);
			Assert.True(StartTests.Shows("A few supplies to start with."));
			StartTests.Click("Gift/Claim");

			// The welcome gift adds 500 soft currency and 10 knight copies, so 1200 gold becomes
			// 1700.
			Assert.True(Pump(() => Stat.SoftCurrency == soft + 500), HailHost.Program.Show());
			Assert.Equal(knights + 10, CardManager.Instance.GetUserCardById("card_knight").Accumulated);
			// A claimed gift drops out of the client's gift list.
			Assert.DoesNotContain(ClientManager.Instance.GiftService.Gifts, g => g.UID == "welcome");
		}

		/// <summary>Taps the calendar's Day 1 once it shows.</summary>
		private static void TapDayOne()
		{
			DailyLoginCellController day1 = null;
			// A cell is matched only by its first text child, which holds the day label.
			Assert.True(Pump(() => (day1 = Object.FindObjectsOfType<DailyLoginCellController>().FirstOrDefault(c => c.GetComponentInChildren<TMPro.TextMeshProUGUI>().text == "Day 1")) != null), HailHost.Program.Show());
			UnityEngine.Headless.Pointer.Click(day1.gameObject);
		}

		[Fact]
		public void DailyLogin_TodaysRewardIsClaimed_NotTwice()
		{
			int soft = Stat.SoftCurrency;
			TapDayOne();

			// Day 1 pays 100 soft currency.
			Assert.True(Pump(() => Stat.SoftCurrency == soft + 100), HailHost.Program.Show());
			Assert.False(DailyLoginController.HasClaimableReward());
			// A second check on the same day comes back with an error and leaves the currency
			// where it was.
			Assert.NotNull(Call<CheckLoginRewardResponse>(cb => ClientManager.Instance.UserService.CheckLoginRewards(cb)).err);
			Assert.Equal(soft + 100, (int)Stat.SoftCurrency);
		}

		[Fact]
		public void DailyLogin_InTheMonthAfterEveryDayWasClaimed_DayOneIsClaimedAgain()
		{
			StartTests.CloseLoginPopups();
			// Marks every day of the month as claimed and puts the last claim 35 days back (35 ×
			// 86400 = 3,024,000 seconds), which is always in an earlier calendar month, so the
			// calendar starts over at Day 1.
			ClientManager.Instance.User.MonthlyLogins = GamedataManager.Instance.Gamedata.DailyLoginRewards.Items.Count;
			ClientManager.Instance.User.LastLoginRewardClaimed = (int)ClientManager.Instance.GetUTCTime() - 35 * 86400;
			Assert.True(DailyLoginController.HasClaimableReward());
			int soft = Stat.SoftCurrency;

			// The login popups are closed by now, so the calendar is opened from the battle tab.
			StartTests.Click("MainHubTab_battle(Clone)/DailyLogin");
			TapDayOne();

			Assert.True(Pump(() => Stat.SoftCurrency == soft + 100), HailHost.Program.Show());
		}

		[Fact]
		public void Quests_TheDailyRewardFinishesTheActiveQuest_WhichTheHubClaims()
		{
			Assert.True(StartTests.Shows("Daily Visit | 0/1"), HailHost.Program.Show());
			// The server-side reward check finishes the Daily Visit quest and pushes the update;
			// the win achievement stays unfinished.
			Assert.Null(Call<CheckLoginRewardResponse>(cb => ClientManager.Instance.UserService.CheckLoginRewards(cb)).err);
			Assert.True(Pump(() => QuestManager.Instance.GetActiveQuest().Completed), "no quest update pushed");
			var quests = Call<AchievementsQuestsResponse>(cb => ClientManager.Instance.AchievementService.GetAchievements(false, cb)).res;
			Assert.Contains(quests.Achievements, a => a.ID == "ach_win_1" && !a.Completed);
			StartTests.CloseLoginPopups();
			int soft = Stat.SoftCurrency;

			StartTests.Click("MainHubTab_battle(Clone)/Quest");

			// Claiming from the hub pays the quest's 50 and moves the active quest on to
			// daily_play_3.
			Assert.True(Pump(() => Stat.SoftCurrency == soft + 50), HailHost.Program.Show());
			Assert.Equal("daily_play_3", QuestManager.Instance.GetActiveQuest().ID);
		}

		[Fact]
		public void Profile_OwnFromTheTopBar_AnothersByNickname_WithStatsSeasonAndDeck()
		{
			string rival = null;
			// The rival's access token comes back through the callback and is used later to look
			// up its nickname.
			StartTests.DeviceWithVeteran(_server.Url, "Rival", access => rival = access);
			ToTheNews();
			StartTests.Click("5.0_MOTD_v2/Close");

			StartTests.Click("GlobalTopBar(Clone)/PlayerInfo");
			PlayerInfoController own = Open<PlayerInfoController>();
			Assert.True(StartTests.Shows("Cards found"), HailHost.Program.Show());
			Assert.NotEmpty(own.GetComponentInChildren<PlayerDeckDisplayController>().GetComponentsInChildren<UICharacterCardController>());
			own.Close();
			// Unity's overloaded == makes a destroyed component equal null, so this waits until
			// the popup is gone.
			Assert.True(Pump(() => own == null));

			// Another player's profile is opened straight from its prefab and filled in by
			// nickname.
			WindowsManager.Open<PlayerInfoController>(PlayerInfoController.GUILD_PREFAB_PATH, UILayer.POPUP, false).Init(StartTests.Nickname(_server.Url, rival));
			PlayerInfoController other = Open<PlayerInfoController>();
			// The stats load asynchronously, so the test waits for at least one row.
			Assert.True(Pump(() => other.GetComponentInChildren<PlayerInfoStatsSectionController>().GetComponentsInChildren<NameValueViewController>().Length > 0));
			Assert.NotEmpty(other.GetComponentInChildren<PlayerDeckDisplayController>().GetComponentsInChildren<UICharacterCardController>());
		}

		[Fact]
		public void Settings_MusicAndSoundTurnedOff_KeptAfterARestart()
		{
			ToTheNews();
			StartTests.Click("5.0_MOTD_v2/Close");
			StartTests.Click("MainHubTab_battle(Clone)/Settings");
			Open<SettingsPopupController>();
			StartTests.Click("8.0_Settings/Music");
			StartTests.Click("8.0_Settings/Sound");
			// Gives the two toggles time to take effect before the reboot.
			Pump(() => false, 1);

			StartTests.Boot(_server.Url, _device);
			// The reboot is complete once client data has downloaded; after that the muted volumes
			// read back as 0.
			Assert.True(Pump(() => ClientManager.Instance != null && ClientManager.Instance.HasClientDataDownloaded, 60));

			Assert.Equal(0f, SettingsManager.Instance.Settings.Options.musicVol);
			Assert.Equal(0f, SettingsManager.Instance.Settings.Options.sfxVol);
		}

		[Fact]
		public void APopup_BlursAndDimsTheHubBehindIt_UntilItCloses()
		{
			ToTheNews();
			StartTests.Click("5.0_MOTD_v2/Close");
			GameObject dimmer = WindowsManager.Instance.transform.Find("MainUICanvas/PopupLayer/Dimmer").gameObject;
			Transform hub = WindowsManager.Instance.transform.Find("MainUICanvas/ScreenLayer");
			// With no popup open, the dimmer is off and ScreenLayer has no CanvasGroup.
			Assert.True(Pump(() => !dimmer.activeSelf && hub.GetComponent<CanvasGroup>() == null));

			StartTests.Click("MainHubTab_battle(Clone)/Settings");
			Assert.True(Pump(() => dimmer.activeSelf && dimmer.GetComponent<UnityEngine.UI.Image>().material.name == "Blurred BG Material"));
			// An open popup turns on the blurred dimmer and hides the hub by setting alpha 0;
			// closing it removes the CanvasGroup again.
			Assert.Equal(0f, hub.GetComponent<CanvasGroup>().alpha);

			StartTests.Click("8.0_Settings/Close");
			Assert.True(Pump(() => !dimmer.activeSelf && hub.GetComponent<CanvasGroup>() == null));
		}

		[Fact]
		public void LevelUp_CardUpgradesReachLevelTwo_TheLevelUpScreenShows_ThenTheAppIsRated()
		{
			// The welcome gift and one level-up through the API give the knight enough copies for
			// the upgrade started from the UI.
			Assert.Null(Call<ClaimGiftResponse>(cb => ClientManager.Instance.GiftService.ClaimGift(ClientManager.Instance.GiftService.Gifts.First(g => g.UID == "welcome"), cb)).err);
			// LevelUpCard's callback takes only an error, so the adapter passes a null result.
			Assert.Null(Call<object>(cb => CardManager.Instance.LevelUpCard(CardManager.Instance.GetUserCardById("card_knight"), e => cb(e, null))).err);
			StartTests.Click("13.0_DailyLogin/Close");
			Assert.True(StartTests.Shows("5.0_MOTD_v2"));
			StartTests.Click("5.0_MOTD_v2/Close");

			// Starts the upgrade on the loadout tab directly rather than through its popup.
			Object.FindObjectOfType<LoadoutTabController>().CardPopupStartUpgrade(CardManager.Instance.GetUserCardById("card_knight"));
			CardLevelUpScreenController screen = Open<CardLevelUpScreenController>();
			// The experience from the upgrade lifts the player to level 2.
			Assert.True(Pump(() => (int)Stat.Level == 2));
			// The screen ends on the card's new level and the copies the next one needs.
			string next = "0/" + GamedataManager.Instance.Gamedata.CardLevelRequirements.RequiredDuplicatesForLevel(4, CardManager.Instance.GetUserCardById("card_knight").Model.RarityType);
			Assert.True(Pump(() => screen.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(t => t.text).Intersect(new[] { "Level 3", next }).Count() == 2), HailHost.Program.Show());
			// The tap is sent again on every poll until the screen is destroyed.
			Assert.True(Pump(() => { HailHost.Program.Run("click 3.2_CardLevelUpScreen/Tap", System.IO.TextWriter.Null); return screen == null; }, 20), HailHost.Program.Show());
			PlayerLevelUpController levelUp = Open<PlayerLevelUpController>();
			Assert.True(Pump(() => levelUp.GetComponentInChildren<TMPro.TextMeshProUGUI>().text == "2"), HailHost.Program.Show());

			// A back press is dropped while a loading view shows: pressed again until the popup closes.
			Assert.True(Pump(() => levelUp == null || HailHost.Program.Run("back", System.IO.TextWriter.Null) < 0), HailHost.Program.Show());
			// Flag and then Trigger raise the prompt directly, without waiting for a natural
			// trigger.
			global::UI.RateMyAppUtil.Flag();
			global::UI.RateMyAppUtil.Trigger();
			Open<RateMyAppController>();
			StartTests.Click("12_RateMyApp/Main/Yes");
			StartTests.Click("12_RateMyApp/RateUs/Rate");
			Assert.True(SettingsManager.Instance.Settings.RateMyAppComplete);
			// The completion is kept locally and is also confirmed in the settings fetched again
			// from the server.
			Assert.True(Pump(() => Call<UserSettings>(cb => ClientManager.Instance.UserSettingsService.GetSettings(cb)).res.RateMyAppComplete));
		}

		[Fact]
		public void RateMyApp_DismissedWithBack_IsNotAskedAgainBeforeItsCooldownEnds()
		{
			StartTests.CloseLoginPopups();
			global::UI.RateMyAppUtil.Flag();
			global::UI.RateMyAppUtil.Trigger();
			RateMyAppController rate = Open<RateMyAppController>();
			Assert.True(Pump(() => rate == null || HailHost.Program.Run("back", System.IO.TextWriter.Null) < 0), HailHost.Program.Show());

			global::UI.RateMyAppUtil.Flag();
			global::UI.RateMyAppUtil.Trigger();
			// The prompt must not appear within the short window after being triggered again.
			Assert.False(Pump(() => Object.FindObjectOfType<RateMyAppController>() != null, 2));
		}

		[Fact]
		public void Rules_AClaimedGiftIsRefusedAgain_AnUnfinishedAchievementIsRefused()
		{
			Gift rules = ClientManager.Instance.GiftService.Gifts.First(g => g.UID == "rules");

			Assert.Null(Call<ClaimGiftResponse>(cb => ClientManager.Instance.GiftService.ClaimGift(rules, cb)).err);
			// The same gift claimed a second time is refused.
			Assert.NotNull(Call<ClaimGiftResponse>(cb => ClientManager.Instance.GiftService.ClaimGift(rules, cb)).err);
			// Neither quest nor achievement is finished here, so both claims are refused.
			Assert.NotNull(Call<ClaimQuestResponse>(cb => ClientManager.Instance.AchievementService.ClaimAchievement("daily_play_3", false, cb)).err);
			Assert.NotNull(Call<ClaimQuestResponse>(cb => ClientManager.Instance.AchievementService.ClaimAchievement("ach_win_1", false, cb)).err);
		}
	}

	/// <summary>The end of a season, on a server whose seasons last seconds.</summary>
	[Collection("Engine")]
	public class MailSeasonTests : IClassFixture<ShortSeasonServerFixture>
	{
		private readonly ShortSeasonServerFixture _server;

		public MailSeasonTests(ShortSeasonServerFixture server)
		{
			_server = server;
		}

		[Fact]
		public void SeasonEnd_TheResultsShowAtLogin_AndTheRewardChestIsClaimed()
		{
			string device = StartTests.DeviceWithVeteran(_server.Url, "Seasoned");
			StartTests.Boot(_server.Url, device);
			Assert.True(Pump(() => ClientManager.Instance != null && ClientManager.Instance.HasClientDataDownloaded, 60));
			// Waits out one season, so the next boot arrives after it has ended.
			Pump(() => false, ShortSeasonServerFixture.Seconds);
			// The second boot of the same device is what shows the season results.
			StartTests.Boot(_server.Url, device);
			SeasonResultsPopupController results = null;
			Assert.True(Pump(() => (results = Object.FindObjectOfType<SeasonResultsPopupController>()) != null, 60), HailHost.Program.Show());
			int soft = ClientManager.Instance.UserStat.SoftCurrency;

			StartTests.Click("SeasonsResults/Claim");

			Assert.True(Pump(() => Object.FindObjectOfType<TreasureRevealController>() != null), HailHost.Program.Show());
			Assert.True(ClientManager.Instance.UserStat.SoftCurrency > soft);
			Assert.Null(Call<GetGiftsResponse>(cb => ClientManager.Instance.GiftService.GetGiftsAndNews(cb)).err);
			// After the claim, no season rewards are left to sort, and the profile records a
			// last-season rank.
			Assert.Empty(ClientManager.Instance.GiftService.GetSortedPlayerSeasonRewards());
			Assert.True(Call<UserProfileResponse>(cb => ClientManager.Instance.UserService.GetUserProfile(ClientManager.Instance.User.Nickname, cb)).res.UserPVP.LastSeasonRank > 0);
		}
	}

	/// <summary>The server with seasons of a few seconds.</summary>
	public class ShortSeasonServerFixture : ServerFixture
	{
		/// <summary>
		/// The same value sets the server's season length and the test's wait.
		/// </summary>
		public const int Seconds = 6;

		protected override void Configure(ProcessStartInfo start)
		{
			// Passed to the server process through its environment when the fixture starts it.
			start.Environment["SEASON_SECONDS"] = Seconds.ToString();
		}
	}
}
