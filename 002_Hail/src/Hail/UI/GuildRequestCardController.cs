/*
 * Lets the player pick one card from their collection to request from their guild. Init stores a
 * completion callback, builds rows of four eligible cards in _cardConfigs and fills the league
 * texts, and the scroll view then reads those rows back through the delegate methods. Tapping a
 * slot scrolls it into view and opens one shared card menu beside it, while tapping the same card,
 * an empty area or Info hides that menu again. Choosing Request in the menu calls the guild
 * service, and only a successful reply runs the callback and closes the window.
 */
using System;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;

namespace Hail.UI
{
	public class GuildRequestCardController : WindowController,
		SimpleScrollView.ISimpleScrollViewDelegate,
		LoadoutSlotController.ISlotEventListener,
		CardMenuController.ICardMenuListener
	{
		#region Inspector Variables

		[SerializeField]
		private TextMeshProUGUI _LeagueText;

		[SerializeField]
		private TextMeshProUGUI _RequestText;

		[SerializeField]
		private SimpleScrollView _CardScrollView;

		#endregion

		#region Member Variables

		private List<LoadoutCardRowController.Config> _cardConfigs = new List<LoadoutCardRowController.Config>();

		private CardMenuController _cardMenuController;
		private LoadoutSlotController _currentSelectedSlot;

		private Action _onRequestCard;

		/// <summary>
		/// Read once in Awake and used by ScrollToIndex to widen the range that must be visible
		/// around a tapped cell.
		/// </summary>
		private Vector2 _cardMenuSize;

		#endregion

		/////////////////////////////////////////////////////////////////////////////
		// Standard MonoBehaviour events ////////////////////////////////////////////
		protected override void Awake()
		{
			base.Awake();

			_CardScrollView.Delegate = this;

			// This prefab is loaded only to read its RectTransform size, and the menu that is
			// actually shown is loaded separately in ShowCardMenu.
			GameObject cardMenuPrefab = UIPrefabsManager.Load("Hail/3.0_DeckManagement/CharacterCardMenu", false, false, false, false);
			RectTransform tranSize = cardMenuPrefab.GetComponent<RectTransform>();
			this._cardMenuSize = tranSize.sizeDelta;
		}

		/////////////////////////////////////////////////////////////////////////////
		// Public functions /////////////////////////////////////////////////////////
		
		/// <summary>
		///  This is the starting point to all flows inside the panel, this is the
		///  function called right when this panel is shown to the user for them to
		///  be able to interact with it.
		/// </summary>
		public void Init(Action onRequestCard)
		{
			this._onRequestCard = onRequestCard;

			this.SetUpRequestableCards();

			var league = GamedataManager.Instance.Gamedata.PvpLeaguesData.GetPlayerLeague();
			if (league != null)
			{
				this._LeagueText.text = string.Format(LocalizationProvider.Localize("ID_REQUEST_CAPACITY_IN_LEAGUE"), league.Number);

				// The request text is formatted from the first two amounts, so with fewer than two
				// entries it keeps whatever it already shows.
				if (league.GuildRequestAmounts.Count >= 2)
				{
					this._RequestText.text = string.Format(LocalizationProvider.Localize("ID_REQUEST_RARITY_AMOUNT"), league.GuildRequestAmounts[0], league.GuildRequestAmounts[1]);
				}
			}
		}

        private void SetUpRequestableCards()
		{
			var cards = CardManager.Instance.GetCardCollection();
			var cardsToRequest = new List<UserCard>();

			var maxRarityForPlayer = 1;

			// A card is kept only if its rarity is within the cap, its level is below the maximum
			// for its rarity, and it has not reached the maximum stack for its level.
			for (int i = 0; i < cards.Count; i++)
			{
				// Skip higher rarity card, capped
				if ((int)cards[i].Model.Rarity > maxRarityForPlayer
					|| cards[i].Level >= GamedataProvider.Gamedata.CardLevelRequirements.MaxLevelForRarity(cards[i].Model.RarityType)
					|| GamedataProvider.Gamedata.CardLevelRequirements.IsMaxStack(cards[i].Level, cards[i].Accumulated, cards[i].Model.RarityType))
				{
					continue;
				}

				cardsToRequest.Add(cards[i]);
			}

			// Sorts by ascending rarity, and because List.Sort is not stable, cards of equal
			// rarity may come out in any order.
			cardsToRequest.Sort((cardA, cardB) => { return cardA.Model.Rarity.CompareTo(cardB.Model.Rarity); });

			const int CARD_COUNT_PER_ROW = 4;

            // For example, 10 cards give 10 / 4 = 2.5, rounded up to 3 rows, and the inner loop
            // breaks early on the last row after two cards; zero cards give zero rows.
            int totalCellCount = Mathf.CeilToInt((float)cardsToRequest.Count / CARD_COUNT_PER_ROW);  // Getting the total row count for card display

			for (int i = 0; i < totalCellCount; i++)
			{
				var cardConfig = new LoadoutCardRowController.Config();

				for (   int j = 0;
						j < CARD_COUNT_PER_ROW;
						j++)
				{
					int cardIndex = i * CARD_COUNT_PER_ROW + j;

					if (cardIndex >= cardsToRequest.Count)
					{
						break;
					}

					cardConfig.CardConfigs.Add(cardsToRequest[cardIndex]);
				}

				// Read before the Add, so IndexInList equals the row's position in _cardConfigs.
				cardConfig.IndexInList = _cardConfigs.Count; // Card config index equals to current count

				_cardConfigs.Add(cardConfig);
			}
		}
	
		/////////////////////////////////////////////////////////////////////////////
		// Helper functions /////////////////////////////////////////////////////////

		private CardMenuController ShowCardMenu(
			Transform parent,
			BELNEZA.Client.Model.UserCard card)
		{
			if (this._cardMenuController == null)
			{
				// lazy initialize this
				this._cardMenuController = UIPrefabsManager.Load<CardMenuController>("Hail/3.0_DeckManagement/CharacterCardMenuNoCanvas", false, false, false);
			}
			this._cardMenuController.gameObject.SetActive(true);

			this._cardMenuController.InitRequestable(card, this);

			// Set parent on scrollview
			this._cardMenuController.transform.SetParent(this._CardScrollView.transform, false);
			// The menu sits under the scroll view rather than under a row, and
			// SetTransformToFollow ties its position to the tapped slot's MenuContainer.
			this._cardMenuController.SetTransformToFollow(parent);

			this._cardMenuController.transform.localPosition = Vector3.zero;

			return this._cardMenuController;
		}

		/// <summary>
		/// Does nothing unless a slot is selected; otherwise it moves the menu back under this
		/// window at 999 on every axis, hides it and clears the selection, so the next tap opens
		/// the menu fresh.
		/// </summary>
		private void ReleaseCardMenu()
		{
			if (this._cardMenuController != null
				&& this._currentSelectedSlot != null)
			{
				this._cardMenuController.transform.SetParent(this.transform, false);
				this._cardMenuController.transform.position = new Vector3(999f, 999f, 999f);
				this._cardMenuController.gameObject.SetActive(false);
				this._currentSelectedSlot = null;
			}
		}

		/////////////////////////////////////////////////////////////////////////////
		// Scroll view callbacks ////////////////////////////////////////////////////
		public int CellCount()
		{
			return this._cardConfigs.Count;
		}

		public string GetCellPath(int index)
		{
			return "Hail/3.0_DeckManagement/CardRow";
		}

		/// <summary>
		/// The cell is cast to the CardRow controller, and this controller is passed as its slot
		/// listener so that taps come back to OnClickSlot.
		/// </summary>
		public void SetCell(int index, ScrollViewCell cell)
		{
			LoadoutCardRowController row = cell as LoadoutCardRowController;
			row.Init(this._cardConfigs[index], this);
		}

		public Vector2 GetCellSize(int index)
		{
			return Vector2.zero;
		}
		
		
		/////////////////////////////////////////////////////////////////////////////
		// Card selection functions /////////////////////////////////////////////////
		public void OnClickSlot(LoadoutSlotController slot)
		{
			// A null slot closes the menu, and a real slot opens it when nothing is selected.
			// Tapping the card already selected (compared by ID) closes the menu, and any other
			// card moves the menu there, scrolling before the menu is shown.
			if (slot != null)
			{
				if (this._currentSelectedSlot == null)
				{
					this.ScrollToIndex(slot.ScrollIndex);

					// No any selected slot, this is the first time to show card menu
					this._currentSelectedSlot = slot;
					this.ShowCardMenu(slot.MenuContainer, slot.Card);
				}
				else if (this._currentSelectedSlot.Card.ID.Equals(slot.Card.ID))
				{
					// Same slot tapped, so we just release the card menu
					this.ReleaseCardMenu();
				}
				else
				{
					this.ScrollToIndex(slot.ScrollIndex);

					// Different slot tapped, then we switch to new menu
					this._currentSelectedSlot = slot;
					this.ShowCardMenu(slot.MenuContainer, slot.Card);
				}
			}
			else
			{
				// Empty slot, so release all menu
				this.ReleaseCardMenu();
			}
		}

		/// <summary>
		/// Keeps the cell plus room for the menu visible. For example, a cell at (0, -400) with a
		/// menu of (300, 200) gives the range (0, 400) to (300, 600), and the view scrolls only
		/// when that range is not already visible.
		/// </summary>
		private void ScrollToIndex(int index)
		{
			Vector2 buttonPosition = this._CardScrollView.GetCellPosition(index);
			buttonPosition.x = Math.Abs(buttonPosition.x);
			buttonPosition.y = Math.Abs(buttonPosition.y);

			Vector2 minAndMax = this._cardMenuSize + buttonPosition;

			if (!this._CardScrollView.IsRangeVisible(buttonPosition, minAndMax))
			{
				this._CardScrollView.ScrollToRange(buttonPosition, minAndMax, false, null);
			}
		}

		/////////////////////////////////////////////////////////////////////////////
		// Card menu functions //////////////////////////////////////////////////////
		public void OnEquipCard(BELNEZA.Client.Model.UserCard card)
		{
			// Nothing for now
		}

		public void OnClickInfo(BELNEZA.Client.Model.UserCard card)
		{
			this.ReleaseCardMenu();

			CardInfoPopupController cardInfo = WindowsManager.Open<CardInfoPopupController>("Hail/3.0_DeckManagement/3.1_CardInfo", UILayer.POPUP, false);
			if (cardInfo != null)
			{
				cardInfo.Init(card, null, null);
			}
		}

		/////////////////////////////////////////////////////////////////////////////
		// Request functions ////////////////////////////////////////////////////////
		public void OnClickRequest(BELNEZA.Client.Model.UserCard card)
		{
			// The loading view stays up until the service answers, and an error only hides it,
			// leaving the window open for another choice.
			WindowsManager.ShowLoading(LoadingViewType.SERVER, true, false);

			ClientManager.Instance.GuildService.AskDonation(card.ID, (err, msg) =>
			{
				WindowsManager.HideLoading(LoadingViewType.SERVER);

				if (err != null)
				{
					// Failed to request card so give player another chance to try
					return;
				}

				if (this._onRequestCard != null)
				{
					this._onRequestCard();
				}

				this.Close();
			});
		}

		/////////////////////////////////////////////////////////////////////////////
		// Unsorted functions ///////////////////////////////////////////////////////

		public void OnClick()
		{
			this.ReleaseCardMenu();
		}
	}
}
