using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using BELNEZA.Client;
using BELNEZA.FTE;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Hail.Tests
{
	/// <summary>The start, from the host's boot scene to the hub, against the stand-in server.</summary>
	[Collection("Engine")]
	public class StartTests : IClassFixture<ServerFixture>
	{
		private readonly ServerFixture _server;

		public StartTests(ServerFixture server)
		{
			_server = server;
		}

		/// <summary>Boots the host's scene (or the one start builds) for a device whose saved files are in dir.</summary>
		internal static void Boot(string serverUrl, string dir, Action start = null)
		{
			// A start stands for a new process: the last game's requests end with it. One still waiting
			// for its retry (a timer) would else be answered, and its errors handled, in the new game.
			if (ClientManager.Instance != null && ClientManager.Instance.Client != null) ClientManager.Instance.Client.CancelPendingRequests();
			UnityEngine.Headless.Scene.Clear();
			ClientErrorManager.FatalErrorActive = false;
			ClientManager.offlineConsentSessionValid = false;
			FtueManager.ForceCleanUp();
			Application.persistentDataPath = dir;
			ClientManager.Servers.LOCAL = serverUrl;
			(start ?? HailHost.Program.Boot)();
		}

		internal static string NewDevice(string prefs = null)
		{
			string dir = Path.Combine(Path.GetTempPath(), "hail-start-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			if (prefs != null) File.WriteAllText(Path.Combine(dir, "playerprefs.json"), prefs);
			return dir;
		}

		internal static bool Shows(string text, double seconds = 30)
		{
			return ServerFixture.Pump(() => HailHost.Program.Show().Contains(text), seconds);
		}

		/// <summary>Taps it once it takes a tap (a closing popup still covers what is behind it).</summary>
		internal static void Click(string name)
		{
			StringWriter output = new StringWriter();
			ServerFixture.Pump(() => {
				output = new StringWriter();
				HailHost.Program.Run("click " + name, output);
				return output.ToString().StartsWith("clicked");
			}, 10);
			Assert.StartsWith("clicked", output.ToString());
		}

		internal static JObject Post(string serverUrl, string path, string token, object body, string header = "belneza-token")
		{
			using HttpClient http = new HttpClient();
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, serverUrl + path) { Content = new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json") };
			if (token != null) request.Headers.Add(header, token);
			return JObject.Parse(http.Send(request).Content.ReadAsStringAsync().Result);
		}

		/// <summary>Closes the login's own popups, today's reward and the news if any: the hub behind them takes no tap while they show.</summary>
		internal static void CloseLoginPopups()
		{
			Assert.True(Shows("[POPUP] Hail/13.0_DailyLogin/13.0_DailyLogin", 60), HailHost.Program.Show());
			Click("13.0_DailyLogin/Close");
			if (Shows("5.0_MOTD_v2", 10)) Click("5.0_MOTD_v2/Close");
			Assert.True(ServerFixture.Pump(() => !HailHost.Program.Show().Contains("13.0_DailyLogin") && !HailHost.Program.Show().Contains("5.0_MOTD_v2")), HailHost.Program.Show());
		}

		/// <summary>A device that already holds an account whose tutorials are done (set up further with its access token).</summary>
		internal static string DeviceWithVeteran(string serverUrl, string nickname, Action<string> setUp = null)
		{
			(string guest, string access) = Veteran(serverUrl, nickname);
			setUp?.Invoke(access);
			return NewDevice(new JObject { ["Consent"] = 1, ["__guest_acount_token__"] = guest, ["__access_token__"] = access }.ToString());
		}

		/// <summary>An account whose tutorials are done: its guest token and its access token.</summary>
		internal static (string guest, string access) Veteran(string serverUrl, string nickname)
		{
			string guest = (string)Post(serverUrl, "/user/guest", null, new { })["result"]["token"];
			string access = (string)Post(serverUrl, "/user/login/guest", guest, new { }, "belneza-guest-token")["headers"]["token"];
			Post(serverUrl, "/fte/batchUpdateFte", access, new { fte_list = new[] { "fte_battle_01", "fte_hub", "fte_hub_05" } });
			Post(serverUrl, "/user/set-nickname", access, new { nickname });
			return (guest, access);
		}

		/// <summary>An account's nickname as the server gives it: its name and its code ("name#code").</summary>
		internal static string Nickname(string serverUrl, string access)
		{
			return (string)Post(serverUrl, "/user/loadout", access, new { })["result"]["user"]["nickname"];
		}

		[Fact]
		public void NewPlayer_AcceptsConsent_LogsInAsGuest_DownloadsDataAndStartsTheFirstBattle()
		{
			Boot(_server.Url, NewDevice());
			Assert.True(Shows("ConsentPopupDialogue"), HailHost.Program.Show());

			Click("ConsentToggle");
			Click("ConsentButton");

			Assert.True(ServerFixture.Pump(() => ClientManager.Instance.HasClientDataDownloaded, 60));
			Assert.NotNull(GamedataManager.Instance.Gamedata.Cards);
			Assert.NotEmpty(PlayerPrefs.GetString("__guest_acount_token__"));
			Assert.True(ServerFixture.Pump(() => GameModeManager.Instance.CurrentModeType == GameModeManager.GameModeType.HailMode, 30));
			Assert.True(FtueManager.InFteBattles());
		}

		[Fact]
		public void TheDebugLauncher_ChoosesLocalAndFte_AndHailStartsTheGameWithThem()
		{
			Boot(_server.Url, NewDevice(), HailHost.Program.Selector);
			UnityEngine.Headless.PlayerLoop.Frame();
			bool fte = Setup.FTEEnabled;
			Assert.StartsWith("gui: DEL\\nData, FTE, DEV_1", HailHost.Program.Show());

			foreach (string button in new[] { "FTE", "LOCAL", "HAIL" })
			{
				StringWriter output = new StringWriter();
				HailHost.Program.Run("gui " + button, output);
				Assert.StartsWith("clicked", output.ToString());
			}

			Assert.True(Shows("ConsentPopupDialogue"), HailHost.Program.Show());
			Assert.True(Setup.fromMenu);
			Assert.Equal(fte ? 0 : 1, PlayerPrefs.GetInt("fte_enabled_pref"));
			Assert.Equal(3, PlayerPrefs.GetInt("server_pref"));
			Click("ConsentToggle");
			Click("ConsentButton");
			Assert.True(ServerFixture.Pump(() => ClientManager.Instance.HasClientDataDownloaded, 60));
			Assert.Equal(_server.Url, ClientManager.GetURI());
		}

		[Fact]
		public void PlayerWithTutorialsDone_ReachesTheHub_AndATabSwitches()
		{
			Boot(_server.Url, DeviceWithVeteran(_server.Url, "Veteran"));

			Assert.True(Shows("tab: MainHubTab_battle", 60), HailHost.Program.Show());
			string hud = HailHost.Program.Show();
			Assert.Contains("texts: Veteran", hud);
			Assert.Contains("click: BtnGlobalMenu(Clone)[0], BtnGlobalMenu_loadout(Clone), BtnGlobalMenu(Clone)[1]", hud);

			CloseLoginPopups();
			Click("BtnGlobalMenu(Clone)[0]");
			Assert.True(Shows("tab: MainHubTab_rewards"), HailHost.Program.Show());
		}

		[Fact]
		public void SecondStart_LogsInWithTheStoredToken_WithoutTheConsentPopup()
		{
			string device = NewDevice();
			Boot(_server.Url, device);
			Assert.True(Shows("ConsentPopupDialogue"));
			Click("ConsentToggle");
			Click("ConsentButton");
			Assert.True(ServerFixture.Pump(() => ClientManager.Instance.HasClientDataDownloaded, 60));
			string userId = ClientManager.Instance.User.Id;

			Boot(_server.Url, device);
			bool consentShown = false;
			Assert.True(ServerFixture.Pump(() => {
				consentShown |= HailHost.Program.Show().Contains("ConsentPopupDialogue");
				return ClientManager.Instance != null && ClientManager.Instance.HasClientDataDownloaded;
			}, 60));

			Assert.False(consentShown);
			Assert.Equal(userId, ClientManager.Instance.User.Id);
		}

		[Fact]
		public void WithoutConsent_TheStartStopsAtThePopup()
		{
			Boot(_server.Url, NewDevice());
			Assert.True(Shows("ConsentPopupDialogue"));

			Click("ConsentButton");
			ServerFixture.Pump(() => false, 3);

			Assert.Contains("ConsentPopupDialogue", HailHost.Program.Show());
			Assert.Null(ClientManager.Instance.User);
			Assert.Empty(PlayerPrefs.GetString("__guest_acount_token__"));
		}
	}

	/// <summary>The server in maintenance: every request answers a fatal error.</summary>
	public class MaintenanceServerFixture : ServerFixture
	{
		protected override void Configure(ProcessStartInfo start)
		{
			start.Environment["MAINTENANCE"] = "1";
		}
	}

	[Collection("Engine")]
	public class StartErrorTests : IClassFixture<MaintenanceServerFixture>
	{
		private readonly MaintenanceServerFixture _server;

		public StartErrorTests(MaintenanceServerFixture server)
		{
			_server = server;
		}

		[Fact]
		public void AFatalErrorFromTheServer_ShowsTheError_AndGoesBackToTheTitle()
		{
			StartTests.Boot(_server.Url, StartTests.NewDevice("{\"Consent\":1}"));
			Assert.True(StartTests.Shows("ID_ERROR_MAINTENANCE_MODE", 60), HailHost.Program.Show());

			// The back key leaves it (it offers no close): pressed again and again, past any loading view.
			ServerFixture.Pump(() => HailHost.Program.Run("back", TextWriter.Null) < 0, 3);
			Assert.Contains("ID_ERROR_MAINTENANCE_MODE", HailHost.Program.Show());
			StartTests.Click("ID_BUTTON_CONTINUE[0]");

			Assert.True(ServerFixture.Pump(() => !HailHost.Program.Show().Contains("ID_ERROR_MAINTENANCE_MODE"), 5));
			Assert.Contains("TitleScreen", HailHost.Program.Show());
			Assert.Equal(GameModeManager.GameModeType.TitleScreenMode, GameModeManager.Instance.CurrentModeType);
		}
	}
}
