/*
 * Builds the emote picker panel from the gamedata emote list and turns button clicks into emote
 * messages. Awake creates one button per emote, placing icons in one row and splitting text emotes
 * across two rows. Each button is initialized with its list index and OnClickEmote as its
 * callback. A click closes the panel and either sends the emote through the PvP service or
 * broadcasts it locally to EmoteDisplayController, while the mute buttons set that class's static
 * mute flag. Input on the panel is enabled only once the intro animation ends, and it is disabled
 * before each outro.
 */
using GamedataManager = BELNEZA.Client.GamedataManager;
using GameEventsManager = BELNEZA.Events.GameEventsManager;
using PvPEmotesData = BELNEZA.Client.Gamedata.PvPEmotesData;

using Animator = UnityEngine.Animator;
using Debug = UnityEngine.Debug;
using TextAnchor = UnityEngine.TextAnchor;
using GameObject = UnityEngine.GameObject;
using Mathf = UnityEngine.Mathf;

using UnityEngine;
using System;
using System.Collections.Generic;
using BELNEZA.Keystone;

namespace Hail.UI
{
	public class EmoteSelectController : MonoBehaviour
	{
		[SerializeField] private Animation _PanelAnim = null;
		[SerializeField] private CanvasGroup _PanelCanvasGroup = null;

		[SerializeField] private GameObject _MuteButton = null;
		[SerializeField] private GameObject _UnmuteButton = null;

		[SerializeField] private Transform _IconsRow = null;
		[SerializeField] private Transform _TextRow1 = null;
		[SerializeField] private Transform _TextRow2 = null;

		/// <summary>
		/// This is the same list and order used at build time, so the index a button passes back
		/// selects the right entry in OnClickEmote.
		/// </summary>
		private List<PvPEmotesData> _emoteDataList = null;

		private const string ANIM_IN = "EmoteTabIn";
		private const string ANIM_OUT = "EmoteTabOut";

		private void Awake()
		{
			// Sampling the intro at time 0 puts the panel in its starting pose. Raycasts stay
			// blocked until ShowPanel finishes.
			_PanelAnim.SampleAtTime(ANIM_IN, 0f);
			_PanelCanvasGroup.blocksRaycasts = false;

			// Initialize UI
			if (GamedataManager.Instance == null)
			{
				return;
			}

			_emoteDataList = GamedataManager.Instance.Gamedata.PvPEmotesData.Items;
			if (_emoteDataList == null)
			{
				return;
			}

			List<GameObject> emoteIconButtonList = new List<GameObject>();
			List<GameObject> emoteTextButtonList = new List<GameObject>();

			for (int i = 0; i < _emoteDataList.Count; ++i)
			{
				PvPEmotesData emoteData = _emoteDataList[i];

				// An entry with a prefab gets an icon button even if it also has a localization
				// id. An entry with neither keeps an empty path, and if the load returns null it
				// is skipped.
				string prefab = string.Empty;
				if (!string.IsNullOrEmpty(emoteData.EmotePrefab))
				{
					prefab = "Hail/1.0_Battle/Emotes/BtnEmoteIcon";
				}
				else if (!string.IsNullOrEmpty(emoteData.EmoteLocId))
				{
					prefab = "Hail/1.0_Battle/Emotes/BtnEmoteText";
				}

				GameObject buttonGameObject = UIPrefabsManager.Load(prefab, false);
				if (buttonGameObject == null)
				{
					continue;
				}

				// Buttons are sorted into rows by the chosen path, so a button without an
				// EmoteButtonController is still placed in a row but is never initialized.
				if (prefab.Equals("Hail/1.0_Battle/Emotes/BtnEmoteIcon"))
				{
					emoteIconButtonList.Add(buttonGameObject);
				}
				else
				{
					emoteTextButtonList.Add(buttonGameObject);
				}

				EmoteButtonController emoteController = buttonGameObject.GetComponent<EmoteButtonController>();
				if (emoteController == null)
				{
					continue;
				}

				emoteController.Init(i, emoteData, OnClickEmote);
			}

			for (int i = 0; i < emoteIconButtonList.Count; ++i)
			{
				emoteIconButtonList[i].transform.SetParent(_IconsRow, false);
			}

			for (int i = 0; i < emoteTextButtonList.Count; ++i)
			{
				// The first half, rounded down, goes to row 1. With 5 text buttons, indexes 0 and
				// 1 go to row 1 and indexes 2 to 4 go to row 2.
				if (i < (emoteTextButtonList.Count / 2))
				{
					emoteTextButtonList[i].transform.SetParent(_TextRow1, false);
				}
				else
				{
					emoteTextButtonList[i].transform.SetParent(_TextRow2, false);
				}
			}
		}

		public void ShowPanel()
		{
			// The callback runs only after the intro clip finishes, so clicks during the slide-in
			// are not received.
			StartCoroutine(_PanelAnim.PlayWithCallback(ANIM_IN,
				() =>
				{
					_PanelCanvasGroup.blocksRaycasts = true;
				}));
		}

		public void OnClickClose()
		{
			_PanelCanvasGroup.blocksRaycasts = false;
			_PanelAnim.Play(ANIM_OUT);
		}

		public void OnClickMute()
		{
			// Only one of the mute and unmute buttons is active at a time; each one hides itself
			// and shows the other.
			OnClickClose();

			EmoteDisplayController.MUTE_EMOTES = true;
			_MuteButton.SetActive(false);
			_UnmuteButton.SetActive(true);
		}

		public void OnClickUnmute()
		{
			OnClickClose();

			EmoteDisplayController.MUTE_EMOTES = false;
			_MuteButton.SetActive(true);
			_UnmuteButton.SetActive(false);
		}

		private void OnClickEmote(int index)
		{
			_PanelCanvasGroup.blocksRaycasts = false;
			_PanelAnim.Play(ANIM_OUT);

			// The panel closes even when the index is out of range or the list never loaded.
			if (_emoteDataList == null || index >= _emoteDataList.Count)
			{
				return;
			}

			// Outside PvP, the emote skips the network and reaches EmoteDisplayController directly
			// as a player emote.
			if (HailGame.Instance.GameType == HailGame.GameTypes.PVP)
			{
				BELNEZA.Client.ClientManager.Instance.HailPVPService.SendEmote(_emoteDataList[index].Id);
			}
			else
			{
				EmoteInfo emoteInfo = new EmoteInfo
				{
					EmoteId = _emoteDataList[index].Id,
					IsPlayer = true
				};

				GameEventsManager.Instance.BroadcastMessage(EmoteDisplayController.EMOTE_MESSAGE, emoteInfo);
			}
		}
	}
}
