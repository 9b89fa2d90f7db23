using System;
using System.Collections.Generic;

using UnityEngine;

using BELNEZA.Keystone.UI;
using BELNEZA.Keystone.Services;
using BELNEZA.Client.Data;
using BELNEZA.Client.Model;
using BELNEZA.Events;
using static GameplayCommon;

using WindUIParticles;


namespace Hail.UI
{
	/// <summary>
	/// Tab for the deck loadout screen. It owns a single card menu instance that is created once
	/// and reused, and it acts as the listener for slot clicks and card menu actions.
	/// </summary>
	public class LoadoutTabController : TabViewCell, LoadoutSlotController.ISlotEventListener, CardMenuController.ICardMenuListener
	{
		#region ACCESSORS
		#endregion // ACCESSORS
		#region INSTANCE MEMBERS
		[SerializeField] private List<CardCollectionAdapter.Sections> _LayoutSections;
		[SerializeField] private CardCollectionScrollViewController _ScrollViewController;

		private CardCollectionAdapter _collectionAdapter = new CardCollectionAdapter();

		private bool _introPlayed = false;

		// To limit updates on the loadout while it's not shown, we keep a flag to know if we should refresh it when it's shown
		private bool _inView = false;
		/// <summary>
		/// This is set by collection and deck events that arrive while the tab is hidden, and it is
		/// consumed once the next time the tab becomes active.
		/// </summary>
		private bool _refreshView = false;
		/// <summary>
		/// This deck ID is captured in Setup and updated whenever a deck update is pushed. When the
		/// tab is left, it is compared with the current selection to decide whether a deck update
		/// must be pushed.
		/// </summary>
		private int _previousSelectedDeck;

		private const string CARD_MENU_PREFAB = "Hail/3.0_DeckManagement/CharacterCardMenu";
		private CardMenuController _cardMenuController;
		private LoadoutSlotController _currentSelectedSlot;
		/// <summary>
		/// The world position of the last clicked slot. It is used as the start point for the XP
		/// fly animation after an upgrade.
		/// </summary>
		private Vector3 _lastSelectedSlotPos;
		#endregion // INSTANCE MEMBERS

		#region GAME LIFECYCLE

		private void Awake()
		{
			// Setup runs before the listeners are registered, so an event can never reach a scroll
			// view that has not been initialised.
			Setup();

			// Subscribe to updates
			GameEventsManager.Instance.RegisterListener("ON_CARD_COLLECTION_UPDATED", OnCardCollectionUpdateEvent);
			GameEventsManager.Instance.RegisterListener("ON_DECKS_UPDATED", OnDecksUpdateEvent);
		}

		private void OnDestroy()
		{
			GameEventsManager.Instance.UnregisterListener("ON_CARD_COLLECTION_UPDATED", OnCardCollectionUpdateEvent);
			GameEventsManager.Instance.UnregisterListener("ON_DECKS_UPDATED", OnDecksUpdateEvent);
		}
		#endregion //GAME LIFECYCLE

		private void Setup()
		{
			// This comparison starts from the deck selected at the time Awake runs, and it is
			// updated each time a tab exit pushes a deck update.
			_previousSelectedDeck = CardManager.Instance.SelectedDeck.ID;

			if(_ScrollViewController != null)
			{
				_ScrollViewController.Init(_LayoutSections, _collectionAdapter, this);

				// The menu prefab is loaded only to read its size for the scroll view layout. The
				// instance is kept as-is and is not the one that ShowCardMenu later creates.
				GameObject go = UIPrefabsManager.Load(CARD_MENU_PREFAB);
				RectTransform tr = go.GetComponent<RectTransform>();
				Vector2 sizeDelta = tr.sizeDelta;

				_ScrollViewController.CardMenuSize = sizeDelta;
			}
		}

		private void OnCardCollectionUpdateEvent()
		{
			// Collection updates are always deferred to the next activation, even when the tab is
			// already in view. Deck updates are the only ones that refresh immediately.
			_refreshView = true;
		}

		private void OnDecksUpdateEvent()
		{
			if(_inView)
			{
				if(_ScrollViewController != null)
					_ScrollViewController.RefreshCollection(false);
			}
			else
			{
				_refreshView = true;
			}
		}

		#region ITabContent

		public override void OnTabWillBecomeActive()
		{
			base.OnTabWillBecomeActive();
			_inView = true;

			if(_refreshView)
			{
				if(_ScrollViewController != null)
					_ScrollViewController.RefreshCollection(false);

				_refreshView = false;
			}

			// Reset runs after any pending refresh, so the scroll view is reset on the refreshed
			// content.
			Reset();

			// The intro animation plays only on the first activation. Every later activation plays
			// the idle animation instead.
			if(!_introPlayed)
			{
				if(_ScrollViewController != null)
					_ScrollViewController.PlayIntro();

				_introPlayed = true;
			}
			else
			{		
				if(_ScrollViewController != null)
					_ScrollViewController.PlayIdle();
			}
		}

		public override void OnTabWillBecomeInactive()
		{
			base.OnTabWillBecomeInactive();
		}

		public override void OnTabDidBecomeActive()
		{
			base.OnTabDidBecomeActive();
		}

		public override void OnTabDidBecomeInactive()
		{
			base.OnTabDidBecomeInactive();
			// The menu is released before _inView is cleared. The deck update is pushed only if
			// the selection differs from the last recorded deck.
			ReleaseCardMenu();
			_inView = false;

			if(	_previousSelectedDeck != CardManager.Instance.SelectedDeck.ID)
			{
				CardManager.Instance.CallUpdateSelectedDeck(false);
				_previousSelectedDeck = CardManager.Instance.SelectedDeck.ID;
			}
		}

		#endregion // ITabContent

		#region Outside Interaction
		public void OnInputAreaClicked()
		{
			ReleaseCardMenu();

			if(_ScrollViewController != null)
				_ScrollViewController.CancelEquipping();
		}
		#endregion //Outside Interaction
		private void Reset()
		{
			if(_ScrollViewController != null)
				_ScrollViewController.Reset();
		}

		/// <summary>
		/// The menu controller is created lazily and reused on every call. Each call re-initialises
		/// it with the new card and listener, then reparents it under the given parent at that
		/// parent's origin.
		/// </summary>
		private CardMenuController ShowCardMenu(Transform parent, UserCard card, Transform followTransform)
		{

			if(_cardMenuController == null)
			{
				_cardMenuController = UIPrefabsManager.Load<CardMenuController>(CARD_MENU_PREFAB);
			}

			_cardMenuController.gameObject.SetActive(true);
			_cardMenuController.Init(card, this);
			_cardMenuController.transform.SetParent(parent, false);
			_cardMenuController.transform.localPosition = Vector3.zero;
			// Follow the position of the card slot we clicked
			_cardMenuController.SetTransformToFollow(followTransform);

			return _cardMenuController;
		}

		private void ReleaseCardMenu()
		{
			// Nothing is released when no slot is selected. A menu shown without a selected slot
			// would stay visible.
			if(_cardMenuController != null && _currentSelectedSlot != null)
			{
				_cardMenuController.transform.SetParent(transform, false);
				// The menu is parked back under this tab and moved far away before being
				// deactivated, so it can be reused on the next click.
				_cardMenuController.transform.position = new Vector3(999f,999f,999f); // Hide it of screen
				_cardMenuController.gameObject.SetActive(false);

				_currentSelectedSlot = null;
			}
		}
		#region Slots

		public void OnClickSlot(LoadoutSlotController slot)
		{
			if(slot != null)
			{
				// Clicking the slot whose card is already selected closes the menu. Clicking any
				// other slot moves the menu to that slot.
				if(_currentSelectedSlot == null)
				{
					// clicked a new slot
					_currentSelectedSlot = slot;
					_lastSelectedSlotPos = slot.transform.position;
					// This relies on _ScrollViewController being set. Unlike other call sites, it
					// is not null-checked here.
					ShowCardMenu(_ScrollViewController.transform, slot.Card, slot.MenuContainer);
				}
				else if(_currentSelectedSlot.Card.ID.Equals(slot.Card.ID))
				{
					ReleaseCardMenu();
				}
				else
				{
					// clicked a new slot
					_currentSelectedSlot = slot;
					_lastSelectedSlotPos = slot.transform.position;
					ShowCardMenu(_ScrollViewController.transform, slot.Card, slot.MenuContainer);
				}
				
			}
			else
			{
				ReleaseCardMenu();
			}
		}
		#endregion //Slots
		#region Card Actions
		public void OnEquipCard(UserCard card)
		{
			ReleaseCardMenu();
			_ScrollViewController.StartCardEquipping(card);
		}

		public void OnClickInfo(UserCard card)
		{
			ReleaseCardMenu();
			CardInfoPopupController popup = WindowsManager.Open<CardInfoPopupController>("Hail/3.0_DeckManagement/3.1_CardInfo", UILayer.POPUP, false);

			if(popup != null)
				popup.Init(card, CardPopupStartUpgrade, CardPopupStartEquip);
		}

		public void OnClickRequest(UserCard card)
		{
		}
		#endregion //Card Actions

		public void OnClick()
		{
			ReleaseCardMenu();
		}

		#region Popup Actions

		public void CardPopupStartUpgrade(UserCard cardToUpgrade)
		{
			// Save the user level before and after the popup happens
			GlobalTopBarController.LockUpdates(true);
			// The levels are captured before the popup opens. The completion callback compares
			// them with the values after the upgrade, and top bar updates stay locked until the XP
			// sequence finishes.
			int previousUserLevel = (int)ServiceLocator.Get<IUserStatProvider>().UserStat.Level;
			int previousCardLevel = (int)cardToUpgrade.Level;

			// Open the level up card popup
			CardLevelUpScreenController popup = WindowsManager.Open<CardLevelUpScreenController>("Hail/3.0_DeckManagement/3.2_CardLevelUpScreen", UILayer.POPUP, false);

			if(popup != null)
			{
				// When the player finishes upgrading the card, we get a callback
				popup.Init(cardToUpgrade, 
					()=>
					{
					// Card was released, just refresh the collection
						if(_ScrollViewController != null)
							_ScrollViewController.RefreshCollectionScrollBack();
					},
					()=>
					{
						// After upgrade, we need to align several things
						int newUserLevel = (int)ServiceLocator.Get<IUserStatProvider>().UserStat.Level;

						// Played the animation sequence of the experience gained to the player
						ShowUpgradeXpGained(cardToUpgrade, previousCardLevel, 
							delegate
							{
								// If we leveled up, play player level up animation
								if(newUserLevel > previousUserLevel)
									ShowPlayerLevelUp(previousUserLevel, newUserLevel);
							});
						
					});
			}
			else
			{
				GlobalTopBarController.LockUpdates(false);
			}
		}

		public void CardPopupStartEquip(UserCard cardToEquip)
		{
			_ScrollViewController.StartCardEquipping(cardToEquip);
		}

		/// <summary>
		/// Every path unlocks the top bar before invoking the callback. With no XP gained, it
		/// unlocks and refreshes immediately.
		/// </summary>
		private void ShowUpgradeXpGained(UserCard card, int oldCardLevel, System.Action callback)
		{
			int xpGained = CalculateXpGained(oldCardLevel, (int)card.Level, card.Model.RarityType);

			if(xpGained > 0)
			{
				GlobalTopBarController.UpdateSoftCurrency(false);

				GlobalTopBarController.PlayCurrencyFlySequence(xpGained, global::UI.UIColorsHelper.GetCurrencyColor(BELNEZA.Client.Consumables.Types.TeamXP,Color.white), _lastSelectedSlotPos,
					GlobalTopBarController.FXStatType.Xp, 
					delegate()
					{
						GlobalTopBarController.LockUpdates(false);

						if(callback != null)
							callback();
					});
			}
			else
			{
				GlobalTopBarController.LockUpdates(false);
				GlobalTopBarController.UpdateValues();

				if(callback != null)
					callback();
			}
		}

		/// <summary>
		/// XP is summed for each level actually gained, from oldLevel+1 through newLevel. For
		/// example, going from level 3 to 5 sums the rewards for levels 4 and 5. No levels gained
		/// gives 0.
		/// </summary>
		private int CalculateXpGained(int oldLevel, int newLevel, RarityTypes rarity)
		{
			int combinedTotal = 0;

			for(int lvl = oldLevel + 1; lvl <= newLevel; lvl++)
			{
				combinedTotal += ServiceLocator.Get<IGamedataProvider>().Gamedata.CardUpgradeXp.GetXpReward(lvl, rarity);
			}

			return combinedTotal;
		}

		private void ShowPlayerLevelUp(int oldLevel, int newLevel)
		{
			GlobalHudController hud = WindowsManager.GetLayerComponent<GlobalHudController>(UILayer.OVERLAY);

			if(hud != null)
				hud.AddLevelUpConfig(new PlayerLevelUpController.Config{ OldLevel = oldLevel, NewLevel = newLevel });
		}

		#endregion //Popup Actions
	}
}
