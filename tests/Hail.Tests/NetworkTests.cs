/*
 * Checks the client's data download end to end. A guest login is posted to the ServerFixture
 * server, and its reply names the game data's URL, hash and version. GamedataManager then
 * downloads and parses that data, then the English localization file beside it. The test pumps the
 * engine until each completion callback fires, then checks the parsed tables.
 */
using System.Net.Http;
using System.Text;
using BELNEZA.Client;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Hail.Tests
{
	/// <summary>The game data and language files, fetched from the stand-in server as the login flow does.</summary>
	[Collection("Engine")]
	public class NetworkTests : IClassFixture<ServerFixture>
	{
		private readonly ServerFixture _server;

		public NetworkTests(ServerFixture server)
		{
			_server = server;
			// Each test starts from an empty headless scene, since the tests of the "Engine"
			// collection share one engine.
			UnityEngine.Headless.Scene.Clear();
		}

		[Fact]
		public void GameDataAndLocalization_DownloadAndParse()
		{
			JToken info;
			using (HttpClient http = new HttpClient())
			{
				// The body is the JSON literal null. The blocking .Result calls hold the test
				// thread until the reply has been read in full.
				string reply = http.PostAsync(_server.Url + "/user/guest", new StringContent("null", Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
				info = JObject.Parse(reply)["gamedata"];
			}
			string url = (string)info["url"];
			GamedataManager manager = new GameObject("ClientManager").AddComponent<GamedataManager>();
			bool parsed = false;
			bool localized = false;

			manager.DownloadAndParse(url, (string)info["hash"], (string)info["version"], () => parsed = true);
			Assert.True(ServerFixture.Pump(() => parsed), "game data not parsed");
			// The localization URL swaps the game data file's name for loc_en.json.gzip in the
			// same folder, e.g. ".../data/gd.json.gzip" gives ".../data/loc_en.json.gzip". Parsing
			// it needs the game data already parsed, hence the order.
			manager.DownloadAndParseLocalization(url.Substring(0, url.LastIndexOf('/')) + "/loc_en.json.gzip", () => localized = true);
			Assert.True(ServerFixture.Pump(() => localized), "localization not parsed");

			Assert.Equal((string)info["version"], manager.Version);
			Assert.NotEmpty(manager.Gamedata.Constants.Items);
			Assert.Equal("Starting up", manager.Gamedata.Localization.FindByPK("ID_SET_1_STEP_1").Text);
		}
	}
}
