/*
 * Shows a guild chat message that asks for a card donation and lets the local player donate to it.
 * Init stores the message through the base class and then calls Refresh. Refresh reads the
 * player's daily donation count, the request's progress and the player's copies of the card, then
 * sets the donate button and the DonationLimitError that explains a block. OnClickDonate reads
 * that stored error, sends the donation and, on success, works out the XP and currency earned and
 * hands them to RunDonationRewardSequence. While the cell is enabled, the ON_CARD_DONATED and
 * ON_CARD_COLLECTION_UPDATED events re-run Refresh, and the static GetDonationLimitStatus repeats
 * the same checks for any message without touching UI.
 */
using System;
using UnityEngine;
using TMPro;
using BELNEZA.Keystone.UI;
using BELNEZA.Keystone.Services;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;

namespace Hail.UI
{
    public class GuildChatCardRequestController : GuildChatCellBaseController
    {
        /// <summary>
        /// Reason a donation is blocked, where None means the player may donate. OnClickDonate
        /// upper-cases the member's name and appends it to the callout localization key, so
        /// renaming a member changes the key it looks up.
        /// </summary>
        public enum DonationLimitError
        {
            None,
            Complete,
            DailyMax,
            RequestMax,
            NoCards,
            Self,
        }
        
        [SerializeField] private TextMeshProUGUI _InventoryCount;
        [SerializeField] private ButtonBaseController _DonateButton;
        [SerializeField] private ProgressBarController _DonateProgressBar;
        
        [SerializeField] private UICharacterCardView _CardViewController;

        /// <summary>
        /// Set by Refresh and read by OnClickDonate. It only returns to None when Refresh finds
        /// that every check passed, so it reflects the last Refresh rather than the live state.
        /// </summary>
        private DonationLimitError _donationLimitError;

        /// <summary>
        /// Receives the reward amounts and the card's position after a successful donation that
        /// earned currency. When it is unset, no reward sequence runs and the top bar is refreshed
        /// directly.
        /// </summary>
        public Action<GuildChatController.DonationRewardsConfig> RunDonationRewardSequence { get; set; }

        /// <summary>
        /// The message must be stored before Refresh runs, because Refresh reads its payload and
        /// counters.
        /// </summary>
        public override void Init(ChatMessage message)
        {
            base.Init(message);
            
            Refresh();
        }

        public void OnClickDonate()
        {
            // The button stays interactable while disabled (see Refresh), so a click on a blocked
            // request lands here and shows the reason. For example, DailyMax looks up
            // ID_DONATION_CALLOUT_LIMIT_DAILYMAX.
            if(_donationLimitError != DonationLimitError.None)
            {
                GlobalCalloutsController.ShowCallout(LocalizationProvider.Localize("ID_DONATION_CALLOUT_LIMIT_" + _donationLimitError.ToString().ToUpper()), GlobalCalloutsController.GetPresetPosition(GlobalCalloutsController.PresetPosition.MIDDLE), "Hail/0.0_Global/HudTextCallout");
                return;
            }

            if(_message.From.Equals(ClientManager.Instance.User.Nickname))
            {
                return;
            }

            // Captured before the request, so the reward effect starts from the card view, or from
            // the cell itself when no card view is assigned.
            Vector3 pos = _CardViewController == null ? transform.position : _CardViewController.transform.position;

            WindowsManager.ShowLoading(LoadingViewType.SERVER, true);

            // The levels are read before the request so the callback can compare them with the
            // level afterwards and detect a level-up caused by the donation's XP.
            int oldPlayerLevel = (int)ServiceLocator.Get<IUserStatProvider>().UserStat.Level;
            int guildLevel = (int)ServiceLocator.Get<IUserStatProvider>().UserStat.GuildLevel;

            // Stops the top bar from showing new values early; every branch of the callback below
            // unlocks it again.
            GlobalTopBarController.LockUpdates(true);

            // The donation is keyed by the message timestamp, and the callback receives either an
            // error or the updated message.
            ClientManager.Instance.GuildService.SendDonation(_message.Timestamp, (err, msg) => 
            {
                WindowsManager.HideLoading(LoadingViewType.SERVER);

                if(err != null)
                {
                    GlobalTopBarController.LockUpdates(false);

                    GlobalTopBarController.UpdateValues();
                }
                else
                {
                    // Copies the server's version into the shared message instance, so the payload
                    // read below reflects the completed donation.
                    _message.CopyMessage(msg);

                    UserCard userCard = null;
                    if(_message != null && _message.Payload != null)
                    {
                        userCard = _message.Payload.GetDonationItemCard();
                    }

                    if(userCard != null)
                    {
    			        BELNEZA.Events.GameEventsManager.Instance.BroadcastMessage("ON_CARD_DONATED", userCard.ID);

                        // The card's rarity selects the base XP and currency from the donation
                        // reward table.
                        int rarity = (int)_message.Payload.GetDonationItemCard().Model.Rarity;

                        //Get currency amount for rarity
                        int xpGained = GamedataProvider.Gamedata.DonationRewards.GetXpRewardForRarity(rarity);
                        int currencyGained = GamedataProvider.Gamedata.DonationRewards.GetCurrencyRewardForRarity(rarity);

                        GuildPerksData perks = GamedataProvider.Gamedata.GuildPerks.FindByLevel(guildLevel);
                        if(perks != null)
                        {
                            // Guild perks add a fraction on top, rounded up: 10 XP with a 0.25
                            // increase gives 10 + ceil(2.5) = 13.
                            xpGained += Mathf.CeilToInt(xpGained * perks.ExpIncrease);
                            currencyGained += Mathf.CeilToInt(currencyGained * perks.SCIncrease);
                        }

                        GlobalTopBarController.LockUpdates(false);

                        // Read after the server response, so a level gained from this donation
                        // shows up as newPlayerLevel being greater than oldPlayerLevel.
                        int newPlayerLevel = (int)ServiceLocator.Get<IUserStatProvider>().UserStat.Level;

                        //Show transition if currency can be collected
                        if(currencyGained > 0 && RunDonationRewardSequence != null)
                        {
            		        GuildChatController.DonationRewardsConfig donationConfig = new GuildChatController.DonationRewardsConfig();
            		        donationConfig.CurrencyGained = currencyGained;
            		        donationConfig.XpGained = xpGained;
            		        donationConfig.OriginPosition = pos;
            		        // The level-up popup is queued only once the reward sequence reports
            		        // completion.
            		        donationConfig.OnComplete = () => 
                            {
                                if(newPlayerLevel > oldPlayerLevel)
                                {
                                    ShowPlayerLevelUp(oldPlayerLevel, newPlayerLevel);
                                }
                            };

                            RunDonationRewardSequence(donationConfig);
                        }
                        else
                        {
						// With no currency to animate, the top bar is unlocked and refreshed at
						// once.
						GlobalTopBarController.LockUpdates(false);
						GlobalTopBarController.UpdateValues();
                        }
                    }
                    else
                    {
					    GlobalTopBarController.LockUpdates(false);

					    GlobalTopBarController.UpdateValues();
                    }
                }
            });
        }

        /// <summary>
        /// Any donation broadcast re-checks this cell, because a donation can change the daily
        /// count and the card quantity that Refresh reads.
        /// </summary>
        private void OnCardDonated(object cardId)
        {
            Refresh();
        }

        private void Refresh()
        {
            // Later checks overwrite the error set by earlier ones, so when several apply the
            // reported reason ranks Self first, then NoCards, RequestMax, Complete, and DailyMax
            // last.
            bool canDonate = true;

            ChatMessagePayload payloadData = _message.Payload;

            // The daily cap comes from the player's current PvP league.
            int maxDaily = GamedataProvider.Gamedata.PvpLeaguesData.GetPlayerLeague().GuildMaxDailyDonationsAmount;
            int dailyDonations = ClientManager.Instance.GuildService.DailyDonations;

            if(dailyDonations >= maxDaily)
            {
                canDonate = false;
                _donationLimitError = DonationLimitError.DailyMax;
            }

            int currentDonations = _message.StatusCounter;
            int maxDonation = payloadData.DonationMax;

            // Progress stays 0 when the request has no maximum, which avoids dividing by zero.
            // With 2 of 5 donations made, the bar shows 0.4 and the label "2/5".
            float donationProgress = 0;
            if(maxDonation > 0)
            {
                donationProgress = currentDonations / (float)maxDonation;
            }

            _DonateProgressBar.Set(donationProgress, currentDonations + "/" + maxDonation);

            // With a maximum of 0 this is always true, so such a request counts as Complete.
            if(currentDonations >= maxDonation)
            {
                canDonate = false;
                _donationLimitError = DonationLimitError.Complete;
            }

            if(_message.HasReachedMaxDonations())
            {
                canDonate = false;
                _donationLimitError = DonationLimitError.RequestMax;
            }

            // A null card means the player owns no copy, so the card art falls back to the static
            // card data for the payload's item id.
            UserCard inventoryCard = payloadData.GetDonationItemCard();
            
            CardModel cardData = null;
            if(inventoryCard != null)
            {
                cardData = inventoryCard.Model;

                int inventoryQuantity = inventoryCard.Accumulated;

                if(inventoryQuantity <= 0)
                {
                    canDonate = false;
                    _donationLimitError = DonationLimitError.NoCards;
                }

                _InventoryCount.text = inventoryQuantity.ToString();
            }
            else
            {
                cardData = GamedataManager.Instance.Gamedata.Cards.FindByPK(payloadData.ItemId);
                
                _InventoryCount.text = "0";
                canDonate = false;
                _donationLimitError = DonationLimitError.NoCards;

                // If the item id matches no card, Refresh stops here with NoCards stored and the
                // card view and button left as they were.
                if(cardData == null) return;
            }

            UICharacterCardView.CharConfig config = new UICharacterCardView.CharConfig();

            config.SpritePath = cardData.Icon;
            // Every "pf_" occurrence is removed from the icon path before it is used as the sprite
            // path.
            config.SpritePath = config.SpritePath.Replace("pf_", string.Empty);
            config.Cost = (int)cardData.Cost;
            config.State = UICharacterCardView.State.ACTIVE;
            config.Rarity = (int)cardData.Rarity;
            config.SmallText = string.Empty;
            config.MainText = string.Empty;
            config.ShowLabel = false;

            _CardViewController.SetConfig(config);

            // The sender's own request can't be donated to. This check runs last so that Self
            // outranks every other reason.
            if(_message.From.Equals(ClientManager.Instance.User.Nickname))
            {
                canDonate = false;
                _donationLimitError = DonationLimitError.Self;
            }

            if(!canDonate)
            {
                _DonateButton.SetState(ButtonState.DISABLED, true);
                // Left interactable so clicks still reach OnClickDonate and show the callout for
                // the stored error.
                _DonateButton.Interactable = true;
            }
            else
            {
                _DonateButton.SetState(ButtonState.ACTIVE, true);

                // This is the only place the error is cleared.
                _donationLimitError = DonationLimitError.None;
            }
        }

        /// <summary>
        /// Listeners exist only while the cell is enabled, and OnDisable removes the same pair.
        /// </summary>
        private void OnEnable()
        {
            BELNEZA.Events.GameEventsManager.Instance.RegisterListener("ON_CARD_DONATED", new Action<object>(OnCardDonated));
            
            BELNEZA.Events.GameEventsManager.Instance.RegisterListener("ON_CARD_COLLECTION_UPDATED", new Action(Refresh));
        }

        private void OnDisable()
        {
            BELNEZA.Events.GameEventsManager.Instance.UnregisterListener("ON_CARD_DONATED", new Action<object>(OnCardDonated));

            BELNEZA.Events.GameEventsManager.Instance.UnregisterListener("ON_CARD_COLLECTION_UPDATED", new Action(Refresh));
        }

        /// <summary>
        /// Queues the level-up popup on the overlay HUD; nothing is shown if that layer has no
        /// GlobalHudController.
        /// </summary>
        private void ShowPlayerLevelUp(int oldLevel, int newLevel)
        {
            GlobalHudController hudController = WindowsManager.GetLayerComponent<GlobalHudController>(UILayer.OVERLAY);

            if(hudController != null)
            {
                hudController.AddLevelUpConfig(new PlayerLevelUpController.Config {OldLevel = oldLevel, NewLevel = newLevel});
            }
        }
        
        /// <summary>
        /// Runs the same checks as Refresh, with the same priority, for any message and without UI
        /// or stored state. It returns None when the message, payload, gamedata provider or client
        /// manager is missing.
        /// </summary>
        public static DonationLimitError GetDonationLimitStatus(ChatMessage msg)
        {
            DonationLimitError donationLimitError = DonationLimitError.None;
            
            if(msg == null) return donationLimitError;
            
            ChatMessagePayload payloadData = msg.Payload;
            if(payloadData == null) return donationLimitError;
            
            IGamedataProvider gamedataProvider = ServiceLocator.Get<IGamedataProvider>();

            if(gamedataProvider == null || gamedataProvider.Gamedata == null || ClientManager.Instance == null) return donationLimitError;

            int maxDaily = gamedataProvider.Gamedata.PvpLeaguesData.GetPlayerLeague().GuildMaxDailyDonationsAmount;
            int dailyDonations = ClientManager.Instance.GuildService.DailyDonations;
            
            if(dailyDonations >= maxDaily)
            {
                donationLimitError = DonationLimitError.DailyMax;
            }
            
            int currentDonations = msg.StatusCounter;
            int maxDonation = payloadData.DonationMax;
            
            if(currentDonations >= maxDonation)
            {
                donationLimitError = DonationLimitError.Complete;
            }
            
            if(msg.HasReachedMaxDonations())
            {
                donationLimitError = DonationLimitError.RequestMax;
            }
            
            UserCard inventoryCard = payloadData.GetDonationItemCard();
            
            CardModel cardData = null;
            if(inventoryCard != null)
            {
                cardData = inventoryCard.Model;

                int inventoryQuantity = inventoryCard.Accumulated;

                if(inventoryQuantity <= 0)
                {
                    donationLimitError = DonationLimitError.NoCards;
                }
            }
            else
            {
                donationLimitError = DonationLimitError.NoCards;
            }
            
            if(msg.From.Equals(ClientManager.Instance.User.Nickname))
            {
                donationLimitError = DonationLimitError.Self;
            }

            return donationLimitError;
        }
    }
}
