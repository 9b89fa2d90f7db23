/*
 * Shows emote bubbles above the player and the opponent, and limits how many emotes each side can
 * show per match. Emote events arrive as EmoteInfo payloads through the game event manager and are
 * looked up in gamedata. Each side has one coroutine that shows the text or icon, waits the
 * emote's duration and then hides it. The static mute flag is shared with the selection panel,
 * which sets it, and this class reads it only for opponent emotes.
 */
using GamedataManager = BELNEZA.Client.GamedataManager;
using GameEventsManager = BELNEZA.Events.GameEventsManager;
using PvPEmotesData = BELNEZA.Client.Gamedata.PvPEmotesData;

using Debug = UnityEngine.Debug;
using TextAnchor = UnityEngine.TextAnchor;
using GameObject = UnityEngine.GameObject;

using System.Collections;
using UnityEngine;

namespace Hail.UI
{
	public class EmoteDisplayController : MonoBehaviour
	{
		/// <summary>
		/// Message key used both to register the listener here and by the selection panel when it
		/// broadcasts a local emote.
		/// </summary>
		public const string EMOTE_MESSAGE = "EMOTE_MESSAGE";

		// Preventing Emote Spam:
		private const string EMOTE_LIMIT_CONST_ID = "emote_limit_per_match";
		private const string EMOTE_LIMIT_CALLOUT = "ID_EMOTE_LIMIT_PER_MATCH_MET";

		[SerializeField] private EmoteSelectController _EmotePanel = null;
		[SerializeField] private BELNEZA.Keystone.UI.ButtonBaseController _EmoteButton = null;

		[SerializeField] private UserEmoteController _OpponentEmote = null;
		[SerializeField] private UserEmoteController _PlayerEmote = null;

		/// <summary>
		/// The running display routine for each side is kept so that a newer emote can stop the
		/// older one before its wait ends and hides the new bubble.
		/// </summary>
		private IEnumerator _opponentRoutine;
		private IEnumerator _playerRoutine;

		// Preventing Emote Spam:
		private int _emoteLimit = 0;
		/// <summary>
		/// These count only emotes that actually started. Both are compared against _emoteLimit,
		/// which is read once in Awake.
		/// </summary>
		private int _playerEmoteCount = 0;
		private int _opponentEmoteCount = 0;

		/// <summary>
		/// Static so the selection panel can toggle it without a reference. Awake clears it so each
		/// new display starts unmuted.
		/// </summary>
		public static bool MUTE_EMOTES = false;

		private void Awake()
		{
			_OpponentEmote.ResetAnim();
			_PlayerEmote.ResetAnim();
			MUTE_EMOTES = false;

			// Preventing Emote Spam:
			_emoteLimit = GamedataManager.Instance.Gamedata.Constants.GetIntConstant(EMOTE_LIMIT_CONST_ID, 0);
		}

		public void ShowPanel()
		{
			// Preventing Emote Spam:
			if (_playerEmoteCount >= _emoteLimit)
			{
				// When the player's count reaches the limit, the callout is shown instead of the
				// panel. With a limit of 0 the panel never opens, because 0 >= 0.
				GlobalCalloutsController.ShowCallout(LocalizationManager.Instance.Localize(EMOTE_LIMIT_CALLOUT),
					GlobalCalloutsController.GetPresetPosition(GlobalCalloutsController.PresetPosition.MIDDLE),
					"Hail/0.0_Global/HudTextCallout");
				return;
			}

			_EmotePanel.ShowPanel();
		}

		// Receives broadcasted messages for Emote events
		private void OnEnable()
		{
			GameEventsManager.Instance.RegisterListener(EMOTE_MESSAGE, OnEmote);
		}

		private void OnDisable()
		{
			GameEventsManager.Instance.UnregisterListener(EMOTE_MESSAGE, OnEmote);
		}

		// Shows User Emote
		public void ShowEmote(bool isPlayer, PvPEmotesData emoteData)
		{
			// Player Emote
			if (isPlayer)
			{
				// Stopping and resetting the animations first clears any bubble still on screen
				// before the new one starts.
				_PlayerEmote.StopAnim();

				if (_playerRoutine != null)
				{
					StopCoroutine(_playerRoutine);
					_playerRoutine = null;
				}

				_playerRoutine = EmoteRoutine(isPlayer, emoteData);
				StartCoroutine(_playerRoutine);

				// Preventing Emote Spam:
				_playerEmoteCount++;
			}
			// Opponent Emote
			else
			{
				// Preventing Emote Spam:
				if (_opponentEmoteCount >= _emoteLimit)
				{
					// Opponent emotes over the limit are dropped before the bubble is touched, so
					// the current one stays visible.
					return;
				}

				_OpponentEmote.StopAnim();

				if (_opponentRoutine != null)
				{
					StopCoroutine(_opponentRoutine);
					_opponentRoutine = null;
				}

				// Muting still stops the current opponent bubble above, and muted emotes do not
				// count toward the limit.
				if (MUTE_EMOTES)
				{
					return;
				}

				_opponentRoutine = EmoteRoutine(isPlayer, emoteData);
				StartCoroutine(_opponentRoutine);

				// Preventing Emote Spam:
				_opponentEmoteCount++;
			}
		}

		public void OnEmote(object emoteObject)
		{
			// Payloads of any other type, and ids missing from gamedata, are ignored without
			// effect.
			EmoteInfo emoteInfo = emoteObject as EmoteInfo;
			if (emoteInfo == null)
			{
				return;
			}

			PvPEmotesData emoteData = GamedataManager.Instance.Gamedata.PvPEmotesData.FindByPK(emoteInfo.EmoteId);
			if (emoteData == null)
			{
				return;
			}

			ShowEmote(emoteInfo.IsPlayer, emoteData);
		}

		private IEnumerator EmoteRoutine(bool isPlayer, PvPEmotesData emoteData)
		{
			UserEmoteController controller = _OpponentEmote;
			if (isPlayer)
			{
				controller = _PlayerEmote;
			}

			// A localization id takes priority over an icon prefab. With neither, the routine ends
			// without showing anything.
			bool isTextEmote = !string.IsNullOrEmpty(emoteData.EmoteLocId);
			if (isTextEmote)
			{
				controller.SetText(LocalizationManager.Instance.Localize(emoteData.EmoteLocId));
			}
			else
			{
				if (string.IsNullOrEmpty(emoteData.EmotePrefab))
				{
					yield break;
				}

				controller.SetIcon(emoteData.EmotePrefab);
			}

			controller.ShowEmote(isTextEmote);

			// EmoteTime is in seconds. If the routine is stopped during this wait, HideEmote is
			// never reached.
			yield return new WaitForSeconds(emoteData.EmoteTime);

			controller.HideEmote(isTextEmote);
		}
	}

	/// <summary>
	/// Event payload for EMOTE_MESSAGE. IsPlayer chooses which side's bubble shows the emote.
	/// </summary>
	public class EmoteInfo
	{
		public bool IsPlayer;
		public string EmoteId;
	}
}
