using System;
using UnityEngine;
using BELNEZA.Keystone.Services;
using BELNEZA.Client.Model;
using TMPro;
using BELNEZA.Keystone.UI;
using BELNEZA.Client.Gamedata;
using UI;

namespace Hail.UI
{
	/// <summary>
	/// Popup for one card, opened either from a player's card (with upgrade and use actions) or
	/// from a bare model at a fixed level (view only).
	/// </summary>
	public class CardInfoPopupController : WindowController {
		#region Inspector

		[SerializeField]
		private PopupTopBarContainer _TopBarContainer;

		[SerializeField]
		private TextMeshProUGUI _RarityText;

		[SerializeField]
		private TextMeshProUGUI _UnitTypeText;

		[SerializeField]
		private TextMeshProUGUI _UnitNameText;

		[SerializeField]
		private TextMeshProUGUI _DescriptionText;

		[SerializeField]
		private TextMeshProUGUI _UpgradeCostText;

		[SerializeField]
		private TextMeshProUGUI _XpGainText;

		[SerializeField]
		private ButtonBaseController _UseButton;

		[SerializeField]
		private ButtonBaseController _UpgradeButton;

		[SerializeField]
		private GameObject[] _ShowWhenUpgradable;
		
		[SerializeField]
		private GameObject[] _HideWhenUpgradable;

		[SerializeField]
		private GameObject[] _HideInMaxState;

		[SerializeField]
		private GameObject[] _HideWhenNotFound;

		[SerializeField]
		private GameObject _MaxLevelGroup;

		[SerializeField]
		private TextMeshProUGUI _MaxLevelText;

		[SerializeField]
		private StatsDisplayController _StatsDisplay;

		[SerializeField]
		private LoadoutSlotController _Card;

		[SerializeField]
		private ButtonBaseController _TournamentToggle;

		#endregion

		#region Private

		/// <summary>
		/// Callback to call when clicking the upgrade button.
		/// Tells the calling screen to update the deck.
		/// </summary>
		private Action<UserCard> _onUpgrade;

		/// <summary>
		/// Callback to call when clicking the use button.
		/// Tells the calling screen to update the deck.
		/// </summary>
		private Action<UserCard> _onUse;

		/// <summary>
		/// Determines if the slot is showing tournamen called. If so, will use the 
		/// card's tournament cap level.
		/// </summary>
		private bool _tournamentView;

		/// <summary>
		/// Determines if the card has enough duplicates for ungrade.
		/// </summary>
		private bool _upgradable;

		/// <summary>
		/// The card data to use.
		/// </summary>
		private UserCard _card;

		/// <summary>
		/// The card model.
		/// </summary>
		private CardModel _cardModel;

		/// <summary>
		/// Determines if the card is not yet unlocked.
		/// </summary>
		private bool _forceActive;

		/// <summary>
		/// Use for when initializing from a model, not from a user card.
		/// </summary>
		private int _overrideLevel = 1;

		#endregion

		#region Properties

		/// <summary>
		/// Resolved through the service locator on every read, so the current soft currency is used
		/// each time it is checked.
		/// </summary>
		private IUserStatProvider UserStatProvider { get { return ServiceLocator.Get<IUserStatProvider>(); } }

		#endregion

		#region API

        /// <summary>
        /// Initializes the popup.
        /// </summary>
        /// <param name="card">Card instance.</param>
		public void Init(UserCard card, Action<UserCard> onUpgrade, Action<UserCard> onUse) {
			if (_TopBarContainer != null) {
				_TopBarContainer.gameObject.SetActive(true);
			}

			// Set state
			_card = card;
			// The card must not be null here; its model drives every lookup below.
			_cardModel = _card.Model;

			_onUpgrade = onUpgrade;
			_onUse = onUse;
			// Reset before UpdateState, which sets it to true only when enough duplicates are held
			// and the card is below max level.
			_upgradable = false;

			if (_Card != null) {
				_Card.Init(card, null);
				_Card.ToggleProgressBar(true);
			}

			SetupView(card.Model);
			// Must run before the stats display and the upgrade button are set up, since both read
			// _upgradable.
			UpdateState(card, card.Model);

			if (_StatsDisplay != null) {
				_StatsDisplay.SetStats(card.Model, card.Level, 
					StatInfoUtility.StatsDisplayType.ALL, false, _upgradable, false,
					"Hail/3.0_DeckManagement/CardInfoStatWidget", true);
			}

			if (_UseButton != null) {
				// Shown only for a card that is not already equipped and when the caller supplied
				// a use action.
				_UseButton.gameObject.SetActive(!CardManager.Instance.IsCardEquipped(card.ID) && onUse != null);
			}

			if (_UpgradeButton != null) {
				if (onUpgrade == null) {
                    _UpgradeButton.gameObject.SetActive(false);
				} else {
					_UpgradeButton.gameObject.SetActive(true);

					if (_upgradable) {
						// Enabled only when duplicates suffice; lacking gold is shown through the
						// text material, not by disabling.
						_UpgradeButton.SetState(BELNEZA.Keystone.UI.ButtonState.ACTIVE, true);
					} else {
						_UpgradeButton.SetState(BELNEZA.Keystone.UI.ButtonState.DISABLED, true);
					}
				}
			}
		}

        /// <summary>
        /// Initializes the popup.
        /// </summary>
        /// <param name="card">Card instance.</param>
        /// <param name="level">Card level.</param>
        public void Init(CardModel card, int level = 1, bool forceActive = false) {
			if (_TopBarContainer != null) {
				_TopBarContainer.gameObject.SetActive(false);
			}

			// Set state
			_cardModel = card;
			_overrideLevel = level;
			_forceActive = forceActive;

			if (_Card != null) {
				// A temporary card with no accumulated duplicates, so the slot can render a model
				// at the given level.
				_Card.Init(new UserCard() {
					ID = card.ID,
					Level = level,
					Accumulated = 0,
				}, null, forceActive);

				_Card.ToggleProgressBar(false);
            }

			SetupView(card);

			if (_StatsDisplay != null) {
				_StatsDisplay.SetStats(card, level, 
					StatInfoUtility.StatsDisplayType.ALL, false, false, false, "Hail/3.0_DeckManagement/CardInfoStatWidget", true);
			}

			// Unlocked state is checked by model ID because in this path there is no player card
			// to check.
			if (!CardManager.Instance.IsCardUnlocked(card.ID)) {
				SetNotFound();

			} else {
				SetDefaultView();
			}

			if (_UseButton != null) {
				_UseButton.gameObject.SetActive(false);
			}

			if (_UpgradeButton != null) {
				_UpgradeButton.gameObject.SetActive(false);
			}
		}

		public void ShowTournamentMode() {
			if (_TournamentToggle != null) {
				_TournamentToggle.SetState(ButtonState.SELECTED, true);
			}

			// The tournament level depends only on rarity and the draft battle mode, not on the
			// player's own level.
			int tournamentCapLevelForCard = GamedataProvider.Gamedata.BattleModes.GetCardLevelForBattleMode((int)_cardModel.Rarity, DataBattleMode.DRAFT);
			if (_Card != null) {
				_Card.Init(new UserCard() {
					ID = _cardModel.ID,
					Level = tournamentCapLevelForCard,
				}, null, _forceActive, tournamentView: true);

				_Card.ToggleProgressBar(false);
			}

			SetDefaultView();

			if (_StatsDisplay != null) {
				_StatsDisplay.SetStats(_cardModel, tournamentCapLevelForCard,
					StatInfoUtility.StatsDisplayType.ALL, false, false, false,
					"Hail/3.0_DeckManagement/CardInfoStatWidget", true);
			}


			// The name is set after SetDefaultView so the tournament icon prefix is not
			// overwritten.
			SetText(_UnitNameText, "<sprite=\"currency\" index=8> " + _cardModel.GetLocalizedName());

			// Disable certain buttons.
			if (_UseButton != null) {
				_UseButton.gameObject.SetActive(false);
			}

			if (_UpgradeButton != null) {
				_UpgradeButton.gameObject.SetActive(false);
			}
		}

		public void HideTournamentMode() {
			if (_TournamentToggle != null) {
				_TournamentToggle.SetState(ButtonState.ACTIVE, true);
			}

			if (_card != null) {
				// Re-running the matching Init rebuilds the normal view from the fields stored by
				// the first call.
				Init(_card, _onUpgrade, _onUse);

			} else {
				Init(_cardModel, _overrideLevel, _forceActive);
			}
		}

		#endregion

		#region UI

		public void SetupView(CardModel cardData) {
			SetText(_RarityText, UICardUtility.GetLocalizedRarity(cardData.RarityType));
			SetText(_UnitTypeText, UICardUtility.GetLocalizedCardType(cardData.CardType));
			SetText(_UnitNameText, cardData.GetLocalizedName());
			SetText(_DescriptionText, cardData.GetLocalizedDescription());

			// GetXpGain returns 0 when the popup was opened from a model alone, since _card is
			// then null.
			SetText(_XpGainText, string.Format("<sprite=\"currency\" index={0}>", 1) + GetXpGain());
		}

		private void SetText(TextMeshProUGUI textComponent, string text) {
			if (textComponent != null) {
				textComponent.text = text;
			}
		}

		private void UpdateState(UserCard card, CardModel cardData) {
			int maxLevel = GetMaxLevel();
			int required = GetRequiredDuplicatesForUpgrade();
			// The cost is that of reaching the next level, for example level 3 to 4 uses level 4's
			// cost.
			int cost = GamedataProvider.Gamedata.CardCostRequirements.RequiredSoftCurrencyForLevel(card.Level + 1, cardData.RarityType);
			SetState(card.Level, maxLevel, card.Accumulated, required, cost);

			// Runs after SetState so the not-found hiding wins over any view SetState just
			// enabled.
			if (!CardManager.Instance.IsCardUnlocked(_card.ID)) {
				SetNotFound();
			}
		}

		/// <summary>
		/// Decides what state to callback to.
		/// </summary>
		private void SetState(int currentLevel, int maxLevel, int accumulated, int required, int cost) {
			// Max level takes priority: a maxed card never shows as upgradable, whatever its
			// duplicates.
			if (currentLevel >= maxLevel) {
				// Check if max level reached.
				SetDefaultView();
				SetMaxState();

			} else if (accumulated >= required) {
				// Check if card is upgradable.
				SetUpgradableView();

				SetText(_UpgradeCostText, "<sprite=\"currency\" index=0>" + cost);

				// The upgrade stays possible with too little gold; only the button text style
				// changes, and the click opens the upsell.
				if (UserStatProvider.UserStat.SoftCurrency >= cost) {
					if (_UpgradeButton != null) {
						_UpgradeButton.SetTextMaterial(MaterialPresetAnimation.MaterialStyles.IDLE);
					}

				} else {
					if (_UpgradeButton != null) {
						_UpgradeButton.SetTextMaterial(MaterialPresetAnimation.MaterialStyles.INVALID);
					}
				}

				_upgradable = true;
				
			} else {
				// Show default
				SetText(_UpgradeCostText, "<sprite=\"currency\" index=0>" + cost);

				SetDefaultView();
			}
		}

		/// <summary>
		/// Sets the default view.
		/// </summary>
		private void SetDefaultView() {
			ToggleObjects(_ShowWhenUpgradable, false);
			ToggleObjects(_HideWhenUpgradable, true);
        }

        /// <summary>
        /// Sets the upgradable view.
        /// </summary>
        private void SetUpgradableView() {
			ToggleObjects(_ShowWhenUpgradable, true);
			ToggleObjects(_HideWhenUpgradable, false);
		}

		/// <summary>
		/// Sets the card as ready to upgrade.
		/// </summary>
		private void SetReadyToUpgrade() {
		}

		/// <summary>
		/// Toggles off not yet found card data.
		/// </summary>
		private void SetNotFound() {
			ToggleObjects(_HideWhenNotFound, false);
		}

		/// <summary>
		/// Sets the view for max level.
		/// </summary>
		private void SetMaxState() {
			// Uses _card, so this path needs a player card; the model-only Init never reaches it.
			ToggleObjects(_HideInMaxState, false);

			if (_MaxLevelGroup != null) {
				_MaxLevelGroup.SetActive(true);

				if (_MaxLevelText != null) {
					_MaxLevelText.text = _card.Level.ToString();
				}
			}
		}

		private void ToggleObjects(GameObject[] objects, bool active) {
			// The arrays must not be null; null entries are skipped.
			for (int i = 0; i < objects.Length; i++) {
				if (objects[i] != null) {
					objects[i].SetActive(active);
				}
			}
		}
		#endregion

		#region CardOperations

		/// <summary>
		/// Upgrades the card.
		/// </summary>
		public void OnClickUpgrade() {
			// Check if upgradable first.
			if (_card.Accumulated < GetRequiredDuplicatesForUpgrade() ||
				_card.Level >= GetMaxLevel()) {
				// Guards against a click while the button is disabled or the state has gone stale.
				return;
			}

			// Check if you have enough gold + spend the amount.
			int cost = GamedataProvider.Gamedata.CardCostRequirements.RequiredSoftCurrencyForLevel(_card.Level + 1, _card.Model.RarityType);
            if (cost <= UserStatProvider.UserStat.SoftCurrency) {
				if (_onUpgrade != null) {
					_onUpgrade(_card);
				}

				// Closes only after the callback, so the caller receives the card while this popup
				// is still open.
				Close();

			} else {
				// Show upsell popup!
				UpsellPopupController upsell = WindowsManager.Open<UpsellPopupController>("Hail/4.0_Store/4.3_Upsell", UILayer.POPUP, false);
				// After the other-currency purchase the gold is checked again; the click is
				// retried only if the player can now pay.
				upsell.Init(UpsellPopupController.UpsellState.UseOtherCurrency, true, cost, () => {
					if (cost <= UserStatProvider.UserStat.SoftCurrency) {
						OnClickUpgrade();
					}
				});
			}
		}

		/// <summary>
		/// Uses the card!
		/// </summary>
		public void OnClickUse() {
			if (_onUse != null) {
				_onUse(_card);
			}

			Close();
		}

		/// <summary>
		/// Returns the total amount of duplicates required to upgrade. Includes duplicates already aquired and duplicates still to aquire.
		/// </summary>
		/// <returns></returns>
		public int GetRequiredDuplicatesForUpgrade() {
			// Looks up the level after the current one, so the count is for the next upgrade.
			return GamedataProvider.Gamedata.CardLevelRequirements.RequiredDuplicatesForLevel(_card.Level + 1, _card.Model.RarityType);
		}

		public int GetMaxLevel() {
			return GamedataProvider.Gamedata.CardLevelRequirements.MaxLevelForRarity(_card.Model.RarityType);
		}

		public int GetXpGain() {
			if(_card == null) {
				return 0;
			}

			return GamedataProvider.Gamedata.CardUpgradeXp.GetXpReward(_card.Level + 1, _card.Model.RarityType);
        }

        public void ToggleTournamentMode()
        {
			// Flips the flag first; ShowTournamentMode and HideTournamentMode themselves do not
			// change it.
			_tournamentView = !_tournamentView;

			if(_tournamentView) {
				ShowTournamentMode();
            } else {
				HideTournamentMode();
            }
        }
		#endregion

    }
}
