/*
 * Works out how far each user or guild has moved on a leaderboard since that board was last seen,
 * and writes the result into each entry's PositionChange. Each board has its own key, built from
 * the current user id, user or guild, global or local, and the leaderboard type. Position
 * snapshots are held in memory per key and saved as JSON in PlayerPrefs. A snapshot is replaced
 * only when some entry moved or is new, so the change shown stays the same across refreshes where
 * nothing moved.
 */
using Packages.UITween.Scripts;
using TMPro;
using UnityEngine;
using BELNEZA.Client.Service;
using BELNEZA;
using BELNEZA.Client;
using System.Linq;
using UnityEngine.UI;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Hail.UI {

	public class LeaderboardDiff : MonoBehaviour {

		/// <summary>
		/// One snapshot record per entry id: the last seen position, plus the change computed when
		/// that snapshot was written, so an unmoved board can show the same change again.
		/// </summary>
		public class PositionCache {

			public int Position;
			public int PositionChange;

			public PositionCache (int position, int positionChange) {
				Position = position;
				PositionChange = positionChange;
			}
		}

		private const string LEADERBOARD_CACHE_PREF_KEY_PREFIX = "LEADERBOARD_CACHE_";
		private const string LEADERBOARD_CACHE_PREF_GLOBAL_USER_SUFFIX = "USER_GLOBAL";
		private const string LEADERBOARD_CACHE_PREF_GLOBAL_GUILDS_SUFFIX = "GUILDS_GLOBAL";
		private const string LEADERBOARD_CACHE_PREF_LOCAL_USER_SUFFIX = "USER_LOCAL";
		private const string LEADERBOARD_CACHE_PREF_LOCAL_GUILDS_SUFFIX = "GUILDS_LOCAL";

		/// <summary>
		/// The outer key is a board's PlayerPrefs key and the inner key is an entry id.
		/// GetLeaderboardCache fills it lazily from PlayerPrefs.
		/// </summary>
		private Dictionary<string, Dictionary<string, PositionCache>> _leaderboardCache = new Dictionary<string, Dictionary<string, PositionCache>>();

		/// <summary>
		/// A null or empty list is ignored. Otherwise the computed change is written into
		/// PositionChange of the listed entries.
		/// </summary>
		public void GetChangeForUsers (bool global, List<UserLeaderboardInfo> userLeaderboard, LeaderboardType leaderboardType) {

			if(userLeaderboard == null || userLeaderboard.Count <= 0) {
				return;
			}

			string keySuffix = string.Empty;
			if (global) {
				keySuffix = LEADERBOARD_CACHE_PREF_GLOBAL_USER_SUFFIX + leaderboardType.ToString();
			}
			else {
				keySuffix = LEADERBOARD_CACHE_PREF_LOCAL_USER_SUFFIX + leaderboardType.ToString();
			}

			List<LeaderboardInfo> infoList = userLeaderboard.Cast<LeaderboardInfo>().ToList();
			// Key layout is user id, then the prefix, then the suffix and the type name. For id 42
			// and type T this gives 42LEADERBOARD_CACHE_USER_GLOBALT.
			GetChangeForLeaderboard(ClientManager.Instance.User.Id + LEADERBOARD_CACHE_PREF_KEY_PREFIX + keySuffix, infoList);
		}

		public void GetChangeForGuilds (bool global, List<GuildsLeaderboardInfo> guildsLeaderboard, LeaderboardType leaderboardType) {

			if(guildsLeaderboard == null || guildsLeaderboard.Count <= 0) {
				return;
			}

			string keySuffix = string.Empty;
			if (global) {
				keySuffix = LEADERBOARD_CACHE_PREF_GLOBAL_GUILDS_SUFFIX + leaderboardType.ToString();
			}
			else {
				keySuffix = LEADERBOARD_CACHE_PREF_LOCAL_GUILDS_SUFFIX + leaderboardType.ToString();
			}

			List<LeaderboardInfo> infoList = guildsLeaderboard.Cast<LeaderboardInfo>().ToList();
			GetChangeForLeaderboard(ClientManager.Instance.User.Id + LEADERBOARD_CACHE_PREF_KEY_PREFIX + keySuffix, infoList);
		}

		/// <summary>
		/// The first pass looks for any entry that is new or moved. The second pass either rebuilds
		/// the snapshot or replays the stored changes. Entries with an empty id are skipped in
		/// every pass.
		/// </summary>
		private void GetChangeForLeaderboard (string key, List<LeaderboardInfo> userLeaderboard) {

			bool positionHasChanged = false;

			// Loads the board's snapshot into _leaderboardCache[key] before the lookups below,
			// which index it without checking.
			GetLeaderboardCache(key);

			for (int i = 0; i < userLeaderboard.Count; i++) {

				if(string.IsNullOrEmpty(userLeaderboard [i].Id)) {
					continue;
				}

				// One new or moved entry is enough to rebuild the whole snapshot, so the scan
				// stops there.
				if (PositionHasChanged(key, userLeaderboard[i])) {
					positionHasChanged = true;
					break;
				}
			}

			if (positionHasChanged) {

				// Clear previous position change cache
				Dictionary<string, PositionCache> positionCaches = new Dictionary<string, PositionCache>();

				// Write new position change cache and put in diff variable.
				for (int i = 0; i < userLeaderboard.Count; i++) {

					if(string.IsNullOrEmpty(userLeaderboard [i].Id)) {
						continue;
					}

					// This must run before _leaderboardCache[key] is replaced below, because it
					// compares against the old snapshot.
					SetPositionChange(key, userLeaderboard [i]);

					PositionCache newCache = new PositionCache(userLeaderboard [i].Position, userLeaderboard [i].PositionChange);
					// Add throws if the list contains the same id twice.
					positionCaches.Add(userLeaderboard [i].Id, newCache);
				}

				// Entries absent from the new list are dropped from the snapshot.
				_leaderboardCache [key] = positionCaches;

				// Save the cache in the position list.
				SaveLeaderboardCache(key);
			}
			else {
				// Set the diff variable correctly from the cache
				for (int i = 0; i < userLeaderboard.Count; i++) {

					if(string.IsNullOrEmpty(userLeaderboard [i].Id)) {
						continue;
					}

					// Nothing moved, so each entry gets the change stored with the snapshot. A
					// rise shown earlier keeps showing until positions change again.
					if(_leaderboardCache[key].ContainsKey(userLeaderboard[i].Id)) {
						userLeaderboard[i].PositionChange = _leaderboardCache[key][userLeaderboard[i].Id].PositionChange;
					}
				}
			}
		}

		/// <summary>
		/// A positive result means the entry moved up. A known entry cached at 7 and now at 4 gives
		/// 7 - 4 = 3. An unknown entry is treated as if it had been at the snapshot's size, so with
		/// 10 cached entries and a new position of 8 the change is 10 - 8 = 2. With no snapshot at
		/// all the change is 0. The key must already be loaded, because it is indexed directly.
		/// </summary>
		public void SetPositionChange (string key, LeaderboardInfo info) {
			int newPos = info.Position;
			int cachedPos = -1;

			if (_leaderboardCache[key].ContainsKey(info.Id)) {
				cachedPos = _leaderboardCache[key][info.Id].Position;
			}

			int leaderboardDiff = 0;

			if (cachedPos == -1) {
				if (_leaderboardCache[key].Count > 0) {
					leaderboardDiff = _leaderboardCache[key].Count - newPos;
				}
				else {
					leaderboardDiff = 0;
				}
			}
			else {
				leaderboardDiff = cachedPos - newPos;
			}

			info.PositionChange = leaderboardDiff;
		}

		/// <summary>
		/// True when the entry has no snapshot record or its stored position differs from the
		/// current one.
		/// </summary>
		private bool PositionHasChanged (string key, LeaderboardInfo info) {

			string investigatedUserId = info.Id;

			// Check user exists
			if (!_leaderboardCache[key].ContainsKey(investigatedUserId)) {

				// Always true if there's no previous data.
				return true;
			}

			else {
				// Return true when we are comparing and the position is different
				if (_leaderboardCache[key][investigatedUserId].Position != info.Position) {
					return true;
				}
				else {
					return false;
				}
			}
		}

		/// <summary>
		/// A loaded, non-empty snapshot is reused. A missing, null or empty one is read again from
		/// PlayerPrefs, so an empty board is re-read on every call. An absent or empty pref gives
		/// an empty dictionary.
		/// </summary>
		private void GetLeaderboardCache (string key) {

			if (_leaderboardCache.ContainsKey(key) && _leaderboardCache[key] != null && _leaderboardCache[key].Count > 0) {
				return;
			}

			Dictionary<string, PositionCache> positionCaches = new Dictionary<string, PositionCache>();

			string positionCacheStr = PlayerPrefs.GetString(key);

			if (!string.IsNullOrEmpty(positionCacheStr)) {

				positionCaches = JsonConvert.DeserializeObject<Dictionary<string, PositionCache>>(positionCacheStr);
			}

			// If this leaderboard doesn't exist, create it.
			if (!_leaderboardCache.ContainsKey(key)) {
				_leaderboardCache.Add(key, positionCaches);
			}
			else {
				_leaderboardCache [key] = positionCaches;
			}
		}

		/// <summary>
		/// Writes the snapshot as JSON under the board key and flushes PlayerPrefs to disk at once.
		/// </summary>
		private void SaveLeaderboardCache (string key) {
			PlayerPrefs.SetString (key, JsonConvert.SerializeObject (_leaderboardCache[key]));
			PlayerPrefs.Save ();
		}
	}
}
