/*
 * Displays one reward marker from a row of one-time tournament rewards. SetReward resolves a store
 * product view and sets the icon through one of three paths: chest, card rarity badge, or item.
 * SetState plays the animation clip for a state and remembers that state. OnClick uses the
 * remembered state to choose a response: a callout, nothing, or a reward tooltip. Index is
 * assigned from outside and is shown in the tooltip as a one-based win count.
 */
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Client;
using BELNEZA.Keystone;
using BELNEZA.Keystone.Services;
namespace Hail.UI
{
    public class OneTimeRewardPip : BELNEZA.Keystone.UI.UIMonoBehaviour
    {
        [SerializeField] private Animation _StateAnimation;
        [SerializeField] private Image _Icon;

        /// <summary>
        /// Zero-based position in the row. OnClick sends Index + 1 as the win count, so the pip at
        /// Index 0 describes the reward for 1 win.
        /// </summary>
        [HideInInspector] public int Index;
        [HideInInspector] public State ClaimedState;

        private const string ANIM_STATE_IDLE = "TournamentOneTimeRewardIdle";
        private const string ANIM_STATE_CLAIMABLE = "TournamentOneTimeRewardCollect";
        private const string ANIM_STATE_CLAIMED_NOFILL = "TournamentOneTimeRewardCollectedNoFill";
        private const string ANIM_STATE_CLAIMED_FILL = "TournamentOneTimeRewardCollectedFill";

        /// <summary>
        /// Holds Idle, the enum default, until SetState runs. A pip clicked before any SetState
        /// call therefore opens the tooltip.
        /// </summary>
        private State _currentState;
        /// <summary>
        /// Passed to the tooltip in OnClick. It stays empty if SetReward was never called.
        /// </summary>
        private string _productReward = string.Empty;

        public enum State
        {
            Idle,
            Claimable,
            ClaimedNoFill,
            ClaimedFill
        }

        /// <summary>
        /// The "chest" test runs before the consumable type is checked, so any product id
        /// containing that substring gets the chest icon whatever its type. The match is
        /// case-sensitive, so "Chest" does not match. If no view is found, the icon keeps its
        /// previous sprite.
        /// </summary>
        public void SetReward(string productReward)
        {
            _productReward = productReward;

            StoreProductView spView = ServiceLocator.Get<IStoreProductViewsProvider>().GetViewForStoreProduct(productReward);
            if (spView != null)
            {
                if (productReward.Contains("chest"))
                {
                    SetChest(spView);
                }
                else if (spView.ConsumableType == BELNEZA.Client.Consumables.Types.Card)
                {
                    SetCard(spView);
                }
                else
                {
                    SetItem(spView);
                }
            }
        }

        /// <summary>
        /// _currentState is updated even when _StateAnimation is missing or the value matches no
        /// case, so OnClick still follows the requested state.
        /// </summary>
        public void SetState(State state)
        {
            switch (state)
            {
                case State.Idle:
                    SetIdle();
                    break;
                case State.Claimable:
                    SetClaimable();
                    break;
                case State.ClaimedNoFill:
                    SetClaimed();
                    break;
                case State.ClaimedFill:
                    SetClaimedWithFill();
                    break;
            }
            _currentState = state;
        }

        private void SetIdle()
        {
            if (_StateAnimation != null)
            {
                _StateAnimation.Play(ANIM_STATE_IDLE);
            }
        }

        private void SetClaimable()
        {
            if (_StateAnimation != null)
            {
                _StateAnimation.Play(ANIM_STATE_CLAIMABLE);
            }
        }

        private void SetClaimed()
        {

            if (_StateAnimation != null)
            {
                _StateAnimation.Play(ANIM_STATE_CLAIMED_NOFILL);
            }
        }

        private void SetClaimedWithFill()
        {

            if (_StateAnimation != null)
            {
                _StateAnimation.Play(ANIM_STATE_CLAIMED_FILL);
            }
        }

        private void SetChest(StoreProductView spView)
        {
            if (_Icon != null)
            {
                _Icon.sprite = HailSpriteManager.Instance.GetSprite(spView.Image);
            }
        }

        /// <summary>
        /// Soft and hard currency use a small icon. The consumable type is cast to int and used as
        /// the item type key, and "_small" is appended to that type's icon name. The view's own
        /// image is used when the product is not currency, the item type is missing, or LoadSprite
        /// returns null.
        /// </summary>
        private void SetItem(StoreProductView spView)
        {
            Sprite itemImage = null;
            if (spView.ConsumableType == BELNEZA.Client.Consumables.Types.SoftCurrency ||
                spView.ConsumableType == BELNEZA.Client.Consumables.Types.HardCurrency)
            {
                BELNEZA.Client.Gamedata.ItemTypeData itemType = GamedataProvider.Gamedata.ItemTypes.FindByPK((int)spView.ConsumableType);
                if (itemType != null)
                {
                    itemImage = UIPrefabsManager.LoadSprite(itemType.GetIcon() + "_small");
                }
            }
            if (itemImage == null)
                itemImage = HailSpriteManager.Instance.GetSprite(spView.Image);

            if (_Icon != null)
            {
                _Icon.sprite = itemImage;
            }
        }

        /// <summary>
        /// Card rewards show a rarity badge instead of card art. The ViewId is tried as a card id
        /// first, then the key of the first content entry. Common is used when neither resolves.
        /// </summary>
        private void SetCard(StoreProductView spView)
        {
            GameplayCommon.RarityTypes rarityType = GameplayCommon.RarityTypes.Common;

            CardModel card = GamedataProvider.Gamedata.Cards.GetCardModelByID(spView.ViewId);
            if (card == null)
            {
                if (spView.Contents != null &&
                    spView.Contents.Count > 0)
                {
                    card = GamedataProvider.Gamedata.Cards.GetCardModelByID(spView.Contents[0].Key);
                    if (card != null)
                    {
                        rarityType = card.RarityType;
                    }
                }
            }
            else
            {
                rarityType = card.RarityType;
            }

            if (_Icon != null)
            {
                // The name is built from the rarity value plus one, padded to two digits. A rarity
                // cast to 2 gives "icon_card_rarity_03".
                _Icon.sprite = HailSpriteManager.Instance.GetSprite("HailAtlas_Global", "icon_card_rarity_" + ((int)rarityType + 1).ToString("00"));
            }
        }

        /// <summary>
        /// Both claimed states show the already-claimed callout, and Claimable returns without
        /// action. Idle, or any unlisted value, opens a tooltip anchored at this pip that closes on
        /// tap, with Claimable set to false.
        /// </summary>
        public void OnClick()
        {
            if (_currentState == State.ClaimedNoFill ||
                _currentState == State.ClaimedFill)
            {
                GlobalCalloutsController.ShowCallout(LocalizationManager.Instance.Localize("ID_ALREADY_CLAIMED"),
                                               GlobalCalloutsController.GetPresetPosition(GlobalCalloutsController.PresetPosition.MIDDLE),
                                               "Hail/0.0_Global/HudTextCallout");
            }
            else if (_currentState == State.Claimable)
            {
                return;
            }
            else
            {
                TournamentOneTimeRewardTooltipController tooltip = UIPrefabsManager.Load<TournamentOneTimeRewardTooltipController>("Hail/10.0_Tournament/TournamentOneTimeRewardTooltip");
                GlobalTooltipController tooltipController = tooltip.GetComponent<GlobalTooltipController>();
                tooltipController.CloseOnTap = true;
                GlobalTooltipController.ShowTooltip(tooltipController, transform.position, UILayer.DIALOGUE);

                TournamentOneTimeRewardTooltipController.Config config = new TournamentOneTimeRewardTooltipController.Config();
                config.Wins = Index + 1;
                config.Product = _productReward;
                config.Claimable = false;
                tooltip.Init(config);
            }
        }
    }
}
