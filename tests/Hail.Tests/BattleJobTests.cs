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
		private static string PlayToTheResults()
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
		private static void ContinueToTheHub(string tab)
		{
			Assert.True(ServerFixture.Pump(() => {
				Tap("Continue");
				return StartTests.Shows("tab: " + tab, 1);
			}, 30), HailHost.Program.Show());
		}

		/// <summary>Boots a player whose tutorials are done and waits for the hub, its loading screen gone, its socket open and the login's popups closed.</summary>
		private void BootInTheHub(string nickname)
		{
			StartTests.Boot(_server.Url, StartTests.DeviceWithVeteran(_server.Url, nickname));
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
			BootInTheHub("Fighter");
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
		public void ATrainingMatchFromTheDecks_EndsWithoutTrophies_BackOnTheDecks()
		{
			BootInTheHub("Trainee");
			StartTests.Click("BtnGlobalMenu_loadout(Clone)[0]");
			Assert.True(StartTests.Shows("Training[0]"), HailHost.Program.Show());
			StartTests.Click("Training");
			StartTests.Click("OK");
			Assert.True(ClientManager.Instance.HailPVPService.IsTraining);

			string results = PlayToTheResults();
			Assert.Contains("Trainee", results);
			Assert.Equal(0, ClientManager.Instance.HailPVPService.GetCompletedMatchesList()[0].TrophyDelta);

			ContinueToTheHub("MainHubTab_loadout");
			Assert.Equal(0, (int)ClientManager.Instance.UserStat.Trophies);
		}
	}
}
