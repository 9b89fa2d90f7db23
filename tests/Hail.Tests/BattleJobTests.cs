using System.Collections.Generic;
using System.IO;
using BELNEZA.Client;
using Hail.UI;
using UnityEngine;
using Xunit;

namespace Hail.Tests
{
	/// <summary>Battles played through to their results and back to the hub, as a player taps through them from the host.</summary>
	[Collection("Engine")]
	public class BattleJobTests : IClassFixture<ServerFixture>
	{
		private readonly ServerFixture _server;

		public BattleJobTests(ServerFixture server)
		{
			_server = server;
		}

		private static string Tap(string line)
		{
			StringWriter output = new StringWriter();
			HailHost.Program.Run("click " + line, output);
			return output.ToString();
		}

		/// <summary>
		/// Plays the tray's first card again and again, troops at the left bridge and spells on the
		/// enemy's left tower, until the match ends and its results show; gives what they show.
		/// </summary>
		internal static string PlayToTheResults()
		{
			Assert.True(ServerFixture.Pump(() => HailHost.Program.Find("LoadoutSlot(Clone)[0]") != null, 60), HailHost.Program.Show());
			bool over = ServerFixture.Pump(() => {
				GameObject slot = HailHost.Program.Find("LoadoutSlot(Clone)[0]");
				if (slot != null)
				{
					CardData card = slot.GetComponent<BattleHudLoadoutSlot>().cardData;
					bool spell = card != null && card.Model.CardType == GameplayCommon.CardTypes.SPELL;
					Tap("LoadoutSlot(Clone)[0]");
					Tap(spell ? "_InputArea 210 1530" : "_InputArea 210 870");
				}
				ServerFixture.Pump(() => HailHost.Program.Find("PostBattleScreen") != null, 1);
				return HailHost.Program.Find("PostBattleScreen") != null;
			}, 240);
			Assert.True(over, HailHost.Program.Show());
			ServerFixture.Pump(() => false, 1);
			return HailHost.Program.Show();
		}

		/// <summary>Continues from the results (Continue may wait a moment for a rematch offer) until the hub shows the tab.</summary>
		internal static void ContinueToTheHub(string tab)
		{
			Assert.True(ServerFixture.Pump(() => {
				Tap("Continue");
				return StartTests.Shows("tab: " + tab, 1);
			}, 30), HailHost.Program.Show());
		}

		/// <summary>Boots a player whose tutorials are done and waits for the hub, its loading screen gone, its socket open and the login's popups closed.</summary>
		internal static void BootInTheHub(string url, string nickname, System.Action<string> setUp = null)
		{
			StartTests.Boot(url, StartTests.DeviceWithVeteran(url, nickname, setUp));
			Assert.True(ServerFixture.Pump(() => {
				string shown = HailHost.Program.Show();
				return shown.Contains("click: BtnGlobalMenu(Clone)[0]") && !shown.Contains("[LOADING]") && ClientManager.Instance.Client.Socket.IsOpen;
			}, 60), HailHost.Program.Show());
			// The hub's login intro runs its course first: a battle asked for during it stays behind
			// its loading screen.
			ServerFixture.Pump(() => false, 8);
			StartTests.CloseLoginPopups();
		}

		[Fact]
		public void ANewPlayersTutorialBattle_EndsWithItsResults_AndLandsInTheHub()
		{
			StartTests.Boot(_server.Url, StartTests.NewDevice());
			Assert.True(StartTests.Shows("ConsentPopupDialogue"));
			StartTests.Click("ConsentToggle");
			StartTests.Click("ConsentButton");

			string results = PlayToTheResults();
			Assert.Contains("Trainer", results);

			ContinueToTheHub("MainHubTab_battle");
			// Recorded as done once the hub's mode is ready, so the next start does not go back to it.
			Assert.True(ServerFixture.Pump(() => SettingsManager.Instance.GetCompletedFteIds().Contains("fte_battle_01"), 30));
			// The top bar names the new player; the tutorial star's flying spawner goes once it has flown.
			ServerFixture.Pump(() => false, 3);
			Assert.True(ServerFixture.Pump(() => {
				string hub = HailHost.Program.Show();
				return hub.Contains("GlobalHudController\n  texts: Player") && !hub.Contains("FlyingObjectSpawner");
			}, 10), HailHost.Program.Show());
		}

		[Fact]
		public void FromTheBattleTab_AFightAgainstTheOpponentWhoIsThere_PaysTrophiesOnTheResults()
		{
			BootInTheHub(_server.Url, "Fighter");
			StartTests.Click("Fight");
			Assert.True(StartTests.Shows("2.1.1_BattleConfirm"), HailHost.Program.Show());
			StartTests.Click("Confirm");
			Assert.True(StartTests.Shows("SearchForOpponents"), HailHost.Program.Show());

			string results = PlayToTheResults();
			Assert.Contains("Fighter", results);
			Assert.Contains("Trainer", results);
			int trophies = ClientManager.Instance.HailPVPService.GetCompletedMatchesList()[0].TrophyDelta;
			Assert.NotEqual(0, trophies);

			ContinueToTheHub("MainHubTab_battle");
			Assert.Equal(System.Math.Max(0, trophies), (int)ClientManager.Instance.UserStat.Trophies);
		}

		[Fact]
		public void AWonMatchsChest_FillsASlot_WhoseTimerStarts_AndGemsOpenIt()
		{
			BootInTheHub(_server.Url, "Opener");
			StartTests.Click("Fight");
			StartTests.Click("Confirm");
			PlayToTheResults();
			Assert.True(ClientManager.Instance.HailPVPService.GetCompletedMatchesList()[0].TrophyDelta > 0, "the match was lost");
			ContinueToTheHub("MainHubTab_battle");
			int gems = ClientManager.Instance.UserStat.TotalPremiumCurrency;

			Assert.True(StartTests.Shows("Tap to unlock | Silver Chest"), HailHost.Program.Show());
			StartTests.Click("ChestSlot(Clone)[0]");
			// The silver chest's timer lasts 3 hours: the slot counts them down.
			Assert.True(StartTests.Shows("Unlocking | Silver Chest | 2h 59m"), HailHost.Program.Show());
			StartTests.Click("ChestSlot(Clone)[0]");

			Assert.True(StartTests.Shows("2.2.2_ChestOpening"), HailHost.Program.Show());
			Assert.InRange(gems - ClientManager.Instance.UserStat.TotalPremiumCurrency, 1, 24);
			Assert.Empty(InventoryManager.Instance.GetPVPChestsConfig().ActiveChests);
		}

		[Fact]
		public void AFightFromTheHub_ClicksAndPlaysItsIntroAndAUnitsSpawnSound()
		{
			List<string> sounds = new List<string>();
			Application.LogCallback heard = (text, stack, type) => { if (text.StartsWith("[Audio] ")) sounds.Add(text.Substring(8)); };
			Application.logMessageReceived += heard;
			try
			{
				BootInTheHub(_server.Url, "Listener");
				StartTests.Click("Fight");
				Assert.True(StartTests.Shows("2.1.1_BattleConfirm"), HailHost.Program.Show());
				StartTests.Click("Confirm");
				Assert.True(ServerFixture.Pump(() => HailHost.Program.Find("LoadoutSlot(Clone)[0]") != null, 60), HailHost.Program.Show());
				Assert.True(ServerFixture.Pump(() => {
					Tap("LoadoutSlot(Clone)[0]");
					Tap("_InputArea 210 870");
					ServerFixture.Pump(() => false, 1);
					return sounds.Exists(s => s.StartsWith("unit_") && s.EndsWith("_spawn"));
				}, 60), string.Join(", ", sounds));
				Assert.Contains("ui_click", sounds);
				Assert.Contains("ui_popup", sounds);
				Assert.Contains("battle_flyin", sounds);
			}
			finally
			{
				Application.logMessageReceived -= heard;
			}
		}

		[Fact]
		public void ATrainingMatchFromTheDecks_EndsWithoutTrophies_BackOnTheDecks()
		{
			BootInTheHub(_server.Url, "Trainee");
			StartTests.Click("BtnGlobalMenu_loadout(Clone)[0]");
			Assert.True(StartTests.Shows("Training"), HailHost.Program.Show());
			StartTests.Click("Training");
			StartTests.Click("OK");
			Assert.True(ClientManager.Instance.HailPVPService.IsTraining);
			// The clock shows the time left, counting down from the mode's three minutes.
			Assert.True(ServerFixture.Pump(() => HailHost.Program.Find("_TimerText") != null && HailHost.Program.Find("_TimerText").GetComponent<TMPro.TMP_Text>().text == "2:55", 60), HailHost.Program.Show());

			string results = PlayToTheResults();
			Assert.Contains("Trainee", results);
			Assert.Equal(0, ClientManager.Instance.HailPVPService.GetCompletedMatchesList()[0].TrophyDelta);

			ContinueToTheHub("MainHubTab_loadout");
			Assert.Equal(0, (int)ClientManager.Instance.UserStat.Trophies);
		}
	}
}
