using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Text;
using BestHTTP;
using Newtonsoft.Json;
using UnityEngine;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone.Services;

namespace BELNEZA.Client
{
	/// <summary>
	/// Fetches the game data and language files the server names and holds their tables. A failed
	/// fetch is tried again until it succeeds, so the callback always comes with the data in place.
	/// </summary>
	public class GamedataManager : MonoBehaviour, IGamedataProvider
	{
		private const float RETRY_SECONDS = 2f;

		private string _hash;

		public static GamedataManager Instance { get; private set; }

		public GamedataWrapper Gamedata { get; private set; }

		public bool Initialized { get; private set; }

		/// <summary>
		/// The version of the parsed game data, which requests report to the server.
		/// </summary>
		public string Version { get; private set; }

		public string gdUrl { get; private set; }

		void Awake()
		{
			Instance = this;
		}

		/// <summary>
		/// Fetches and parses the game data at url, unless the data of this hash and version is
		/// already parsed.
		/// </summary>
		public void DownloadAndParse(string url, string hash, string version, Action callback)
		{
			if (Initialized && hash == _hash && version == Version)
			{
				callback();
				return;
			}
			Download(url, text =>
			{
				Gamedata = JsonConvert.DeserializeObject<GamedataWrapper>(text);
				gdUrl = url;
				_hash = hash;
				Version = version;
				Initialized = true;
				callback();
			});
		}

		/// <summary>
		/// Fetches a language file and makes it the localization table.
		/// </summary>
		public void DownloadAndParseLocalization(string url, Action callback)
		{
			Download(url, text =>
			{
				Gamedata.Localization = JsonConvert.DeserializeObject<LocalizationWrapper>(text);
				callback();
			});
		}

		/// <summary>
		/// Hands on the body as text, unzipped when it is gzip data.
		/// </summary>
		private void Download(string url, Action<string> onText)
		{
			new HTTPRequest(new Uri(url), HTTPMethods.Get, (HTTPRequest req, HTTPResponse res) =>
			{
				if (req.State == HTTPRequestStates.Finished && res.StatusCode >= 200 && res.StatusCode < 300)
				{
					onText(Decode(res.Data));
					return;
				}
				Debug.LogError("Game data download failed: " + url + " " + (res != null ? res.StatusCode.ToString() : req.State.ToString()));
				StartCoroutine(Retry(url, onText));
			}).Send();
		}

		private IEnumerator Retry(string url, Action<string> onText)
		{
			yield return new WaitForSeconds(RETRY_SECONDS);
			Download(url, onText);
		}

		private static string Decode(byte[] data)
		{
			if (data.Length > 1 && data[0] == 0x1f && data[1] == 0x8b)
			{
				using (GZipStream gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
				using (StreamReader reader = new StreamReader(gzip, Encoding.UTF8))
				{
					return reader.ReadToEnd();
				}
			}
			return Encoding.UTF8.GetString(data);
		}
	}
}
