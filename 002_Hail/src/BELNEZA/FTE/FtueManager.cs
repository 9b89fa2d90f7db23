using UnityEngine;
using BELNEZA.Events;

namespace BELNEZA.FTE
{
	/// <summary>
	/// Runs the first-time tutorials. A sequence whose id is not yet among the player's completed
	/// ones starts; a completed one is skipped. A started sequence lasts until the game leaves the
	/// mode it led to, and is then recorded as completed in the player's settings (at once, when
	/// started with recordOnStart).
	/// </summary>
	public partial class FtueManager : MonoBehaviour
	{
		static string _current;
		static object _modeOfSequence;

		public static bool InTutorial
		{
			get { return _current != null; }
		}

		void OnEnable()
		{
			GameEventsManager.Instance.RegisterListener(GameEventStrings.ON_GAME_MODE_READY, OnGameModeReady);
		}

		void OnDisable()
		{
			GameEventsManager.Instance.UnregisterListener(GameEventStrings.ON_GAME_MODE_READY, OnGameModeReady);
		}

		/// <summary>True when the sequence starts now; false when FTE is off, it is done, or another one runs.</summary>
		public static bool CheckAndStartSequence(string id, bool recordOnStart = true)
		{
			if (!Setup.FTEEnabled || string.IsNullOrEmpty(id) || InTutorial || SettingsManager.Instance == null) {
				return false;
			}
			if (SettingsManager.Instance.GetCompletedFteIds().Contains(id)) {
				return false;
			}
			_current = id;
			_modeOfSequence = null;
			if (recordOnStart) {
				SettingsManager.Instance.AddIdToCompletedFTEs(id);
			}
			UnityEngine.Debug.Log("[FTE] start " + id);
			return true;
		}

		/// <summary>True while one of the tutorial battles runs.</summary>
		public static bool InFteBattles()
		{
			return InTutorial && _current.StartsWith("fte_battle");
		}

		/// <summary>Drops the running sequence without recording it (after a fatal error).</summary>
		public static void ForceCleanUp()
		{
			_current = null;
			_modeOfSequence = null;
		}

		void OnGameModeReady(object mode)
		{
			if (!InTutorial) {
				return;
			}
			if (_modeOfSequence == null) {
				_modeOfSequence = mode;
				return;
			}
			if (Equals(_modeOfSequence, mode)) {
				return;
			}
			string done = _current;
			ForceCleanUp();
			if (!SettingsManager.Instance.GetCompletedFteIds().Contains(done)) {
				SettingsManager.Instance.AddIdToCompletedFTEs(done);
			}
		}
	}
}
