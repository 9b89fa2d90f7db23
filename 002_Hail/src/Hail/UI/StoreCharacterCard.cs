/*
 * Shows a card product as a character card with a duplicate-progress bar. Both configure overloads
 * resolve a card id and call Setup. Setup uses the player's owned card or a level 1 placeholder,
 * builds the card view once, fills the bar and subscribes to collection, deck and upgrade events.
 * Those events call Refresh, which reloads the card, broadcasts a max-stack event when the count
 * changes into a full stack, and redraws the bar. _lastAccumulated carries the last seen duplicate
 * count between these calls.
 */
using BELNEZA.Client.Model;
using BELNEZA.Events;
using BELNEZA.Keystone.Services;
using UI;
using UI.LibraryDetail;
using UnityEngine;
using UnityEngine.UI;

namespace Hail.UI
{
    public class StoreCharacterCard : StoreDecorator
    {
        [SerializeField]
        private Transform _CardContainer;

        [SerializeField]
        private LoadoutSlotProgressBarController _ProgressBar;

        /// <summary>
        /// Created by the first CreateCard call and reused by later calls.
        /// </summary>
        private UICharacterCardView _characterCard;

        private UserCard _card;

        /// <summary>
        /// Last duplicate count shown. It is -1 until Setup runs, and it is the start value for
        /// animated bar fills.
        /// </summary>
        private int _lastAccumulated = -1;

        public override void ConfigView(DecoratorConfig config)
        {
            if (config.ProductView == null)
            {
                return;
            }
            string cardId = config.ProductView.ViewId;
            CardModel cardModelByID = GamedataProvider.Gamedata.Cards.GetCardModelByID(config.ProductView.ViewId);
            // When the view id is not a card id, it is treated as a product id, and the product's
            // ItemID is used as the card id.
            if (cardModelByID == null)
            {
                Product productById = ProductsManager.Instance.GetProductById(config.ProductView.ViewId);
                cardId = productById.ItemID;
            }
            Setup(cardId, config.Available, config.ProductView.Quantity);
        }

        public override void ConfigView(DecoratorConfig decoratorConfig, ProductDrop drop)
        {
            // Drops pass their own id and quantity, and the view is not consulted for either.
            Setup(drop.GetID(), decoratorConfig.Available, drop.GetQuantity());
        }

        private void RegisterEvents()
        {
            GameEventsManager.Instance.RegisterListener("ON_CARD_COLLECTION_UPDATED", Refresh);
            GameEventsManager.Instance.RegisterListener("ON_DECKS_UPDATED", Refresh);
            GameEventsManager.Instance.RegisterListener("ON_CARD_UPGRADED", Refresh);
        }

        /// <summary>
        /// Pairs with RegisterEvents so the destroyed card stops receiving Refresh callbacks.
        /// </summary>
        private void OnDestroy()
        {
            GameEventsManager.Instance.UnregisterListener("ON_CARD_COLLECTION_UPDATED", Refresh);
            GameEventsManager.Instance.UnregisterListener("ON_DECKS_UPDATED", Refresh);
            GameEventsManager.Instance.UnregisterListener("ON_CARD_UPGRADED", Refresh);
        }

        private void Setup(string cardId, StoreProductAvailability active = StoreProductAvailability.Available, int quantityOverride = -1)
        {
            UserCard userCardById = CardManager.Instance.GetUserCardById(cardId);
            // A card the player does not own is shown as a level 1 card with no duplicates.
            if (userCardById == null)
            {
                userCardById = new UserCard();
                userCardById.ID = cardId;
                userCardById.Level = 1;
                userCardById.Accumulated = 0;
            }
            // Ids with no card model leave the cell unchanged and register no events.
            if (!(userCardById.Model == null))
            {
                _card = userCardById;
                CreateCard(_card, active, quantityOverride);
                UpdateBar(_card);
                RegisterEvents();
                _lastAccumulated = _card.Accumulated;
            }
        }

        private void Refresh()
        {
            UserCard userCardById = CardManager.Instance.GetUserCardById(_card.ID);
            if (userCardById == null)
            {
                userCardById = new UserCard();
                userCardById.ID = _card.ID;
                userCardById.Level = 1;
                userCardById.Accumulated = 0;
            }
            _card = userCardById;
            // Broadcasts only when the count changed since the last refresh and the new count is a
            // full stack for the card's level and rarity, so repeated events with the same count
            // do not fire it again.
            if (_lastAccumulated != _card.Accumulated && GamedataProvider.Gamedata.CardLevelRequirements.IsMaxStack(_card.Level, _card.Accumulated, _card.Model.RarityType))
            {
                GameEventsManager.Instance.BroadcastMessage("PRODUCT_REACHED_MAX_STACK", _card.ID);
            }
            _lastAccumulated = _card.Accumulated;
            UpdateBar(_card);
        }

        private void CreateCard(UserCard card, StoreProductAvailability active, int quantityOverride = -1)
        {
            if (_characterCard == null)
            {
                _characterCard = UIPrefabsManager.Load<UICharacterCardView>("Hail/Cards/StoreCharacterCard");
                ExpandToParent(_CardContainer, _characterCard.GetComponent<RectTransform>());
            }
            string sprite = card.Model.Icon;
            if (card.Model.AvailableDateType == CardModel.AvailableType.Unreleased)
            {
                sprite = "icon_card_unreleased";
            }
            // Any availability other than Available masks the card. The "+N" label appears only
            // for quantities above 1, so a quantity of 3 shows "+3".
            UICharacterCardView.CharConfig charConfig = new UICharacterCardView.CharConfig
            {
                SpritePath = sprite,
                Cost = (int)card.Model.Cost,
                Rarity = (int)card.Model.Rarity,
                State = ((active != StoreProductAvailability.Available) ? UICharacterCardView.State.Mask : UICharacterCardView.State.Default),
                ShowLabel = (quantityOverride > 1)
            };
            if (charConfig.ShowLabel)
            {
                charConfig.LabelColor = UIColorsHelper.GetRarityColor(card.Model.RarityType).SecondaryColor;
                charConfig.MainText = "+" + quantityOverride;
            }
            _characterCard.SetConfig(charConfig);
        }

        /// <summary>
        /// Stretches the child to fill the parent by anchoring it to both corners with zero size
        /// and zero offset. Passing false to SetParent keeps the child's local values instead of
        /// its world position.
        /// </summary>
        private void ExpandToParent(Transform parent, RectTransform childRt)
        {
            childRt.transform.SetParent(parent, false);
            childRt.anchorMin = Vector2.zero;
            childRt.anchorMax = Vector2.one;
            childRt.sizeDelta = Vector2.zero;
            childRt.anchoredPosition = Vector2.zero;
        }

        private void UpdateBar(UserCard card, bool animate = false)
        {
            int maxLevel = GamedataProvider.Gamedata.CardLevelRequirements.MaxLevelForRarity(card.Model.RarityType);
            // The required duplicates are those for the next level, so a level 4 card uses the
            // requirement for level 5.
            int required = GamedataProvider.Gamedata.CardLevelRequirements.RequiredDuplicatesForLevel(card.Level + 1, card.Model.RarityType);
            SetBarState(card.Level, maxLevel, card.Accumulated, required, animate);
        }

        private void SetBarState(int currentLevel, int maxLevel, int accumulated, int required, bool animate = false)
        {
            LoadoutSlotProgressBarController.BarState state = LoadoutSlotProgressBarController.BarState.None;
            // Below max level, the bar is Upgradable once accumulated reaches required (for
            // example 12 of 10), and Idle otherwise. At max level it is Max, and required becomes
            // the rarity's overdraft limit.
            state = ((currentLevel < maxLevel) ? ((accumulated >= required) ? LoadoutSlotProgressBarController.BarState.Upgradable : LoadoutSlotProgressBarController.BarState.Idle) : LoadoutSlotProgressBarController.BarState.Max);
            if (state == LoadoutSlotProgressBarController.BarState.Max)
            {
                required = GamedataProvider.Gamedata.Constants.GetCardOverdraftLimitForRarity(_card.Model.RarityType);
            }
            if (_ProgressBar != null)
            {
                if (animate)
                {
                    // The animated path starts from the previous count and then records the new
                    // one; the bar state is not passed on this path.
                    _ProgressBar.AnimateWithText(_lastAccumulated, accumulated, required);
                    _lastAccumulated = accumulated;
                }
                else
                {
                    _ProgressBar.Set(accumulated, required, state);
                }
            }
        }

        /// <summary>
        /// Animates the bar from the last shown count, so it needs Setup to have set _card first.
        /// </summary>
        public void RefreshBar()
        {
            UpdateBar(_card, true);
        }
    }
}
