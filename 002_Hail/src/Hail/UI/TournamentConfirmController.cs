/*
 * Shows a tournament confirmation window. Init fills name and description labels, the entry fee,
 * the prize chests for zero wins and for max wins, the top reward card, and one widget per
 * one-time reward with its claimed state. OnClickJoin chooses between free entry, an upsell popup,
 * and joining at once. Joining builds a TournamentJoinConfig, passes it to the onJoin callback,
 * and closes the window. If Init returned early on a null tournament, _entryProduct stays null and
 * OnClickJoin does nothing.
 */
using BELNEZA.Client;
using static BELNEZA.Client.Consumables;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Keystone;
using BELNEZA.Keystone.Services;
using BELNEZA.Keystone.UI;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Hail.UI
{
    /// <summary>
    /// Passed to the join callback. The id comes from TournamentConfig, not from the tournament
    /// data, and UseFreeTokens records whether free entry was used.
    /// </summary>
    public class TournamentJoinConfig
    {
        public string TournamentId;
        public bool UseFreeTokens;
    }

    public class TournamentConfirmController : WindowController
    {
        [SerializeField] private TextMeshProUGUI _Name;
        [SerializeField] private TextMeshProUGUI _Description;
        [SerializeField] private TextMeshProUGUI _ExtendedDescription;
        [SerializeField] private TextMeshProUGUI _GuaranteedCurrency;
        [SerializeField] private TextMeshProUGUI _GuaranteedCards;
        [SerializeField] private TextMeshProUGUI _TopCurrency;
        [SerializeField] private TextMeshProUGUI _TopCards;
        [SerializeField] private TextMeshProUGUI _AtNoWins;
        [SerializeField] private TextMeshProUGUI _AtTopWins;
        [SerializeField] private TextMeshProUGUI _JoinText;
        [SerializeField] private Transform _FinalRewardContainer;
        [SerializeField] private Transform _OneTimeRewardsContainer;
        [SerializeField] private GameObject _ClaimedIcon;

        private BELNEZA.Client.Gamedata.TournamentData _tournament;
        private TournamentConfig _tournamentConfig;
        private Product _entryProduct;

        private System.Action<TournamentJoinConfig> _onJoin;

        /// <summary>
        /// _entryProduct is resolved before the setup calls, and OnClickJoin depends on it.
        /// </summary>
        public void Init(BELNEZA.Client.Gamedata.TournamentData tournament, TournamentConfig tournamentConfig, System.Action<TournamentJoinConfig> onJoin)
        {
            if (tournament == null)
            {
                return;
            }

            _tournament = tournament;
            _tournamentConfig = tournamentConfig;
            _onJoin = onJoin;
            _entryProduct = ProductsManager.Instance.GetProductById(_tournament.EntryProduct);

            if (_Name != null)
            {
                _Name.text = LocalizationProvider.Localize(tournament.NameLocId);
            }
            if (_Description != null)
            {
                _Description.text = LocalizationProvider.Localize(tournament.DescLocId);
            }
            if (_ExtendedDescription != null)
            {
                _ExtendedDescription.text = LocalizationProvider.Localize(tournament.ExtendedDescLocId);
            }

            SetUpEntryFee();
            SetUpGuaranteedPrizes();
            SetUpMaxPrizes();
            SetTopReward();
            SetOneTimeRewardList();

            if (_AtNoWins != null)
            {
                // The same localized format is filled with 0 and with MaxWins to label the two
                // ends of the prize range.
                _AtNoWins.text = string.Format(LocalizationProvider.Localize("ID_TOURNAMENT_CONFIRMATION_AT_WINS"), 0);
            }
            if (_AtTopWins != null)
            {
                _AtTopWins.text = string.Format(LocalizationProvider.Localize("ID_TOURNAMENT_CONFIRMATION_AT_WINS"), _tournament.MaxWins);
            }
        }

        /// <summary>
        /// Checks run in order. Free entry wins even when the player cannot afford the price. Too
        /// little hard currency opens a buy popup with no join callback, so the player must press
        /// Join again. Too little soft currency opens a popup that can run joinAction. For example,
        /// a 100 soft-currency price with 80 held takes the soft-currency path.
        /// </summary>
        public void OnClickJoin()
        {
            if (_entryProduct == null)
            {
                return;
            }

            bool useFreeTokens = false;

            // The lambda captures the local useFreeTokens, so setting it true before the call
            // reaches the config. Close runs even when _onJoin is null.
            System.Action joinAction = () =>
            {
                if (_onJoin != null)
                {
                    TournamentJoinConfig config = new TournamentJoinConfig();
                    config.TournamentId = _tournamentConfig.ID;
                    config.UseFreeTokens = useFreeTokens;
                    _onJoin(config);
                }
                Close();
            };

            if (TournamentManager.HasFreeEntry(_tournament))
            {
                useFreeTokens = true;
                joinAction();
            }
            else if (_entryProduct.GenericProductCurrencyType == Types.HardCurrency &&
                ClientManager.Instance.UserStat.TotalPremiumCurrency < _entryProduct.Price)
            {
                UpsellPopupController popup = WindowsManager.Open<UpsellPopupController>("Hail/4.0_Store/4.3_Upsell");
                popup.Init(UpsellPopupController.UpsellState.BuyHardCurrency, false, (int)_entryProduct.Price);
            }
            else if (_entryProduct.GenericProductCurrencyType == Types.SoftCurrency &&
                (int) ClientManager.Instance.UserStat.SoftCurrency < _entryProduct.Price)
            {
                UpsellPopupController popup = WindowsManager.Open<UpsellPopupController>("Hail/4.0_Store/4.3_Upsell");
                popup.Init(UpsellPopupController.UpsellState.UseOtherCurrency, false, (int)_entryProduct.Price, () =>
                {
                    joinAction();
                });
            }
            else
            {
                joinAction();
            }
        }

        private void SetUpEntryFee()
        {
            if (_JoinText != null)
            {
                _JoinText.text = TournamentManager.GetEntryFeeText(_tournament);
            }
        }

        private void SetUpGuaranteedPrizes()
        {
            if (_GuaranteedCurrency == null || _GuaranteedCards == null)
            {
                return;
            }

            // The chest for 0 wins is the guaranteed minimum. Each label is a TextMeshPro sprite
            // tag, using the item type's integer as the index into the "currency" sprite asset,
            // followed by the amount.
            ChestData chestData = TournamentManager.GetPrizeChestData(_tournament, 0);
            if (chestData == null)
            {
                return;
            }
            _GuaranteedCurrency.text = string.Format("<sprite=\"currency\" index={0}>", (int)ModelBase.ItemTypes.SoftCurrency) + chestData.SoftCurrency.ToString();
            _GuaranteedCards.text = string.Format("<sprite=\"currency\" index={0}>", (int)ModelBase.ItemTypes.CardPack) + chestData.TotalCards;
        }

        private void SetUpMaxPrizes()
        {
            if (_TopCurrency == null || _TopCards == null)
            {
                return;
            }

            ChestData chestData = TournamentManager.GetPrizeChestData(_tournament, _tournament.MaxWins);
            if (chestData == null)
            {
                return;
            }
            _TopCurrency.text = string.Format("<sprite=\"currency\" index={0}>", (int)ModelBase.ItemTypes.SoftCurrency) + chestData.SoftCurrency.ToString();
            _TopCards.text = string.Format("<sprite=\"currency\" index={0}>", (int)ModelBase.ItemTypes.CardPack) + chestData.TotalCards;
        }

        /// <summary>
        /// A card-type top reward is drawn from its first content entry's id and quantity. Other
        /// types go to CreateItemCard. The claimed icon is still updated when no view is found, and
        /// turns on once the highest wins claimed reaches MaxWins.
        /// </summary>
        private void SetTopReward()
        {
            string product = _tournament.TopReward;
            if (_FinalRewardContainer == null || string.IsNullOrEmpty(product))
            {
                return;
            }
            StoreProductView spView = ServiceLocator.Get<IStoreProductViewsProvider>().GetViewForStoreProduct(product);
            if (spView != null)
            {
                if (spView.ConsumableType == Types.Card)
                {
                    CreateCharacterCard(spView.Contents[0].Key, spView.Contents[0].GetValue());
                }
                else
                {
                    CreateItemCard(spView);
                }
            }

            if (_ClaimedIcon != null)
            {
                int highestWins = TournamentManager.GetHighestWinsClaimed(_tournamentConfig.ID);
                _ClaimedIcon.SetActive(highestWins >= _tournament.MaxWins);
            }
        }

        /// <summary>
        /// A ViewId containing "chest" selects the chest prefab. Quantity text appears only above
        /// 1, so 3 shows "+3" and 1 shows nothing.
        /// </summary>
        private void CreateItemCard(StoreProductView view)
        {
            string controllerName = "ItemCard";
            if (view.ViewId.Contains("chest"))
            {
                controllerName = "ChestCard";
            }

            UICardView card = UIPrefabsManager.Load<UICardView>("Hail/Cards/" + controllerName);
            BELNEZA.Keystone.UI.UIUtility.ExpandToParent(_FinalRewardContainer, card.GetComponent<RectTransform>());
            UICardView.Config cardConfig = new UICardView.Config();
            cardConfig.SpritePath = view.Image;
            cardConfig.MainText = view.Quantity > 1 ? "+" + view.Quantity : string.Empty;
            cardConfig.FramePath = "card_frame_item";
            card.SetConfig(cardConfig);
        }

        /// <summary>
        /// An unknown card id creates nothing. ShowLabel follows MainText, so the label appears
        /// only for a quantity above 1.
        /// </summary>
        private void CreateCharacterCard(string cardId, int quantity)
        {
            CardModel card = GamedataProvider.Gamedata.Cards.GetCardModelByID(cardId);

            if (card == null)
            {
                return;
            }

            UICharacterCardView characterCard = UIPrefabsManager.Load<UICharacterCardView>("Hail/Cards/CharacterCard");
            BELNEZA.Keystone.UI.UIUtility.ExpandToParent(_FinalRewardContainer, characterCard.GetComponent<RectTransform>());
            UICharacterCardView.CharConfig cardConfig = new UICharacterCardView.CharConfig();
            cardConfig.SpritePath = card.Icon;
            cardConfig.Cost = (int)card.Cost;
            cardConfig.Rarity = (int)card.Rarity;
            cardConfig.State = UICharacterCardView.State.ACTIVE;
            cardConfig.SmallText = string.Empty;
            cardConfig.MainText = quantity > 1 ? "+" + quantity : string.Empty;
            cardConfig.MainTextColor = global::UI.UIColorsHelper.GetRarityColor(card.RarityType).TextColor;
            cardConfig.LabelColor = global::UI.UIColorsHelper.GetRarityColor(card.RarityType).SecondaryColor;
            cardConfig.ShowLabel = !string.IsNullOrEmpty(cardConfig.MainText);
            characterCard.SetConfig(cardConfig);
        }

        /// <summary>
        /// One widget is created per win threshold, and its product is matched by index. If the
        /// product list is shorter, ProductId is left unset. With highest wins 5 and thresholds 3
        /// and 7, only the first widget is marked claimed.
        /// </summary>
        private void SetOneTimeRewardList()
        {
            if (_OneTimeRewardsContainer == null || _tournament.OneTimeRewardsAtWins == null || _tournament.OneTimeRewardsAtWins.Count <= 0)
            {
                return;
            }

            int highestWins = TournamentManager.GetHighestWinsClaimed(_tournamentConfig.ID);
            for (int i = 0; i < _tournament.OneTimeRewardsAtWins.Count; ++i)
            {
                TournamentOneTimeWidgetController.Config config = new TournamentOneTimeWidgetController.Config();
                config.Wins = _tournament.OneTimeRewardsAtWins[i];
                if (i < _tournament.OneTimeRewardsProduct.Count)
                {
                    config.ProductId = _tournament.OneTimeRewardsProduct[i];
                }
                config.Claimed = highestWins >= config.Wins;

                TournamentOneTimeWidgetController widget = UIPrefabsManager.Load<TournamentOneTimeWidgetController>("Hail/10.0_Tournament/TournamentOneTimeWidget");
                widget.transform.SetParent(_OneTimeRewardsContainer, false);

                widget.Init(config);
            }
        }
    }
}
