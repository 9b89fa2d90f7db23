using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Hail.Tests
{
	[Collection("Engine")]
	public class GamedataTests
	{
		private static readonly string DataDir = FindDataDir();
		private static readonly string BaseUrl = ServeDataDir();

		private readonly GamedataWrapper _gd;

		/// <summary>
		/// Loads the game data and the English text as the login does: through GamedataManager,
		/// from a file host that gzips the language file like the server's.
		/// </summary>
		public GamedataTests()
		{
			Fresh.Engine();
			GameObject core = new GameObject("Core");
			GamedataManager manager = core.AddComponent<GamedataManager>();
			core.AddComponent<LocalizationManager>();
			bool loaded = false;
			manager.DownloadAndParse(BaseUrl + "gamedata.json", "hash", "v1", () =>
				manager.DownloadAndParseLocalization(BaseUrl + "loc_en.json.gzip", () => loaded = true));
			Stopwatch clock = Stopwatch.StartNew();
			while (!loaded && clock.Elapsed.TotalSeconds < 10)
			{
				PlayerLoop.Frame();
				Thread.Sleep(2);
			}
			Assert.True(loaded);
			_gd = GamedataManager.Instance.Gamedata;
		}

		[Fact]
		public void TheDataFileFillsEveryTableAndTheTextTranslates()
		{
			foreach (FieldInfo table in typeof(GamedataWrapper).GetFields())
			{
				object rows = table.GetValue(_gd);
				Assert.True(rows != null, table.Name + " is missing");
				Assert.True(((ICollection)rows.GetType().GetField("Items").GetValue(rows)).Count > 0, table.Name + " is empty");
			}
			Assert.True(GamedataManager.Instance.Initialized);
			Assert.Equal("v1", GamedataManager.Instance.Version);
			Assert.Equal("Knight", _gd.Cards.GetCardModelByID("card_knight").GetLocalizedName());
			Assert.Equal("ID_NOT_THERE", LocalizationManager.Instance.Localize("ID_NOT_THERE"));
		}

		[Fact]
		public void RowsAreFoundByTheirFirstFieldWhateverTheKeyType()
		{
			Assert.Equal(3, (int)_gd.Cards.FindByPK("card_knight").Cost);
			Assert.Null(_gd.Cards.FindByPK("card_none"));
			Assert.Equal(500, _gd.GuildExperience.FindByPK("2").ExpTotal);
			Assert.Equal(7, _gd.BattleModes.FindByPK(DataBattleMode.FTE).InitialMana);
			Assert.Equal("fte_bot_2", _gd.FTEBattles.FindByPK(2).BotBehaviourId);
			Assert.Equal(new[] { "event_goblin_rush_1", "event_goblin_rush_2" }, _gd.EventInfo.GetEventInfo("event_goblin_rush").ConvertAll(e => e.ImagePath));
			Assert.Empty(_gd.EventInfo.GetEventInfo("event_none"));
		}

		[Fact]
		public void ConstantsGiveTheDefaultWhenAbsentOrUnreadable()
		{
			Assert.Equal(5, _gd.Constants.GetIntConstant("initial_mana", 0));
			Assert.Equal(7, _gd.Constants.GetIntConstant("not_there", 7));
			Assert.Equal(7, _gd.Constants.GetIntConstant("PUSH_GAME_TITLE", 7));
			Assert.True(_gd.Constants.GetBoolConstant("battle_reconnect"));
			Assert.True(_gd.Constants.GetBoolConstant("not_there", true));
			Assert.Equal("", _gd.Constants.GetStringConstant("not_there"));
			Assert.Null(_gd.Constants.GetConstantByID("not_there"));
			Assert.Equal(60, new ConstantsWrapper().GetPVPFriendlyBattleTimeout());
		}

		[Fact]
		public void CardLevelsFollowTheRequirementTables()
		{
			CardLevelRequirementsDataWrapper levels = _gd.CardLevelRequirements;
			Assert.Equal(new[] { 8, 6, 4, 2 }, new[] { 0, 1, 2, 3 }.Select(r => levels.MaxLevelForRarity(r)));
			Assert.True(levels.IsCardMaxLevel(8, GameplayCommon.RarityTypes.Common));
			Assert.False(levels.IsMaxStack(7, 299, GameplayCommon.RarityTypes.Common));
			Assert.True(levels.IsMaxStack(7, 300, GameplayCommon.RarityTypes.Common));
			Assert.Equal(20, _gd.CardCostRequirements.RequiredSoftCurrencyForLevel(3, 1));
			Assert.Equal(6, _gd.BattleModes.GetCardLevelForBattleMode(0, DataBattleMode.TOURNAMENT));
			Assert.Equal(1, _gd.BattleModes.GetCardLevelForBattleMode(0, DataBattleMode.REGULAR));
		}

		[Fact]
		public void ItemKeysResolveToCardsOrItemTypes()
		{
			Assert.Equal(Consumables.Types.Card, Consumables.FindItemByKey("card_knight").ConsumableType());
			Assert.Equal(Consumables.Types.SoftCurrency, Consumables.FindItemByKey("sc").ConsumableType());
			Assert.Null(Consumables.FindItemByKey("not_there"));
			Assert.Equal(GameplayCommon.RarityTypes.Rare, new UserCard { ID = "card_giant" }.Model.RarityType);
		}

		/// <summary>
		/// Every text id that the code or a view names as a literal has a text, so no screen shows a
		/// raw id. A prefix (an id ending in _) counts with the values its callers complete it with,
		/// where they come from an enum or the game data; the others are left to the literal ids. Every
		/// id that the stand-in server answers (its errors) has a text too.
		/// </summary>
		[Fact]
		public void EveryTextIdTheCodeOrAViewShowsHasAText()
		{
			string root = Path.GetFullPath(Path.Combine(DataDir, "..", "..", ".."));
			var files = new[] { "001_part", "002_Hail" }.SelectMany(d => Directory.GetFiles(Path.Combine(root, d, "src"), "*.cs", SearchOption.AllDirectories))
				.Concat(Directory.GetFiles(Path.Combine(root, "002_Hail", "Assets"), "*.json", SearchOption.AllDirectories).Where(f => !f.StartsWith(DataDir)));
			var ids = files.SelectMany(f => Regex.Matches(File.ReadAllText(f), "\"(ID_[A-Z0-9_]+)\"").Select(m => m.Groups[1].Value))
				.Where(id => !id.EndsWith("_"))
				// named but never shown: a culture name, and error keys whose callers only test for an error
				.Except(new[] { "ID_TIME_CULTURE_INFO", "ID_MATCH_ID_EMPTY", "ID_VIDEO_NOT_AVAILABLE" })
				.Concat(new[] { "", "areas" }.SelectMany(d => Directory.GetFiles(Path.Combine(root, "stubs", "server", d), "*.js"))
					.SelectMany(f => Regex.Matches(File.ReadAllText(f), "'(ID_[A-Z0-9_]+)'").Select(m => m.Groups[1].Value)))
				.Concat(Enum.GetNames(typeof(GuildTypes)).Select(n => "ID_GUILD_TYPE_" + n))
				.Concat(Enum.GetNames(typeof(GuildUserStatus)).Select(n => "ID_GUILD_USER_STATUS_" + n))
				.Concat(Enum.GetNames(typeof(Hail.UI.CardCollectionAdapter.SortMode)).Select(n => "ID_SORT_" + n))
				.Concat(Enum.GetNames(typeof(Hail.UI.GuildChatCardRequestController.DonationLimitError)).Where(n => n != "None").Select(n => "ID_DONATION_CALLOUT_LIMIT_" + n.ToUpper()))
				.Concat(_gd.Cards.Items.SelectMany(c => new[] { c.StatsToShow, c.StatsToShowPopup, c.StatsToShowPreview }).Where(l => l != null).SelectMany(l => l).Select(s => "ID_STAT_" + s.ToUpper()));
			Assert.Empty(ids.Distinct().Where(id => LocalizationManager.Instance.Localize(id) == id));
			// a view's label shows its text through its Localization key, never the id as its text
			Assert.DoesNotContain(files.Where(f => f.EndsWith(".json")), f => Regex.IsMatch(File.ReadAllText(f), "\"text\": \"ID_"));
		}

		private static string FindDataDir()
		{
			string dir = AppContext.BaseDirectory;
			while (!Directory.Exists(Path.Combine(dir, "002_Hail", "Assets", "Data")))
			{
				dir = Path.GetDirectoryName(dir);
			}
			return Path.Combine(dir, "002_Hail", "Assets", "Data");
		}

		/// <summary>
		/// Serves the data folder on a free local port; "name.gzip" gets the file "name" gzipped.
		/// </summary>
		private static string ServeDataDir()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			HttpListener host = new HttpListener();
			host.Prefixes.Add(url);
			host.Start();
			new Thread(() =>
			{
				while (true)
				{
					HttpListenerContext context = host.GetContext();
					string name = context.Request.Url.AbsolutePath.TrimStart('/');
					bool zip = name.EndsWith(".gzip");
					byte[] body = File.ReadAllBytes(Path.Combine(DataDir, zip ? name.Substring(0, name.Length - 5) : name));
					using (Stream output = zip ? new GZipStream(context.Response.OutputStream, CompressionMode.Compress) : context.Response.OutputStream)
					{
						output.Write(body, 0, body.Length);
					}
				}
			}) { IsBackground = true }.Start();
			return url;
		}
	}
}
