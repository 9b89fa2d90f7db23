/*
 * Reveals a card won from a treasure. Init resolves the user's card and sets the rarity and level
 * labels, the progress bar at StartCount against the next level's requirement, and a character
 * card showing the amount or an unlocked label. PlayAnimation first fills the bar from StartCount
 * to EndCount. When there is overflow, it then fades the bar out and counts the soft currency up
 * by OverflowSoftCurrency before calling onComplete. The skip methods stop the running coroutines
 * and jump straight to the idle or final state. _card is set in Init and read by most of the other
 * methods.
 */
using Hail.Sound;
using SharedLib;
using System;
using System.Collections;
using BELNEZA.Client.Model;
using TMPro;

namespace Hail.UI
{
    public sealed class TreasureRevealLayoutCard : TreasureRevealLayoutBase
    {
        #region Fields

        [UnityEngine.SerializeField]
        private TextMeshProUGUI _LevelText;

        [UnityEngine.SerializeField]
        private LoadoutSlotProgressBarController _ProgressBar;

        [UnityEngine.SerializeField]
        private UnityEngine.CanvasGroup _MaxStackObject;

        [UnityEngine.SerializeField]
        private UnityEngine.CanvasGroup _CurrencyContainer;

        [UnityEngine.SerializeField]
        private PulseTextController _AmountText;

        [UnityEngine.SerializeField]
        private TextMeshProUGUI _ConvertedAmountText;

        private UICharacterCardView _characterCard;

        private UserCard _card;

        [UnityEngine.SerializeField]
        private float _TotalBarAnimationTime = 1;

        [UnityEngine.SerializeField]
        private float _ConversionAnimationTime = 1;

        #endregion

        #region Methods

        /// <summary>
        /// Returns the card's rarity as an int, or 0 if Init has not yet stored a card.
        /// </summary>
        public override int GetFxId()
        {
            if (_card != null)
            {
                return (int)_card.Model.Rarity;
            }

            return 0;
        }

        public override void Init(Config layoutConfig) 
        {
            // Without CardManager or its card list, the card is built from the treasure itself at
            // level 1 and treated as unlocked, so the character card shows the unlocked label
            // instead of "+amount".
            UserCard card = new UserCard();
            bool unlocked = false;
            if (CardManager.Instance != null && CardManager.Instance.Cards != null)
            {
                card = CardManager.Instance.GetUserCardById(layoutConfig.Treasure.GetID());
                unlocked = CardManager.Instance.IsNewCard(card.ID);
            }
            else
            {
                card.ID = layoutConfig.Treasure.GetID();
                card.Accumulated = layoutConfig.Treasure.GetQuantity();
                card.Level = 1;
                unlocked = true;
            }

            // Stored before base.Init so that everything after it, including GetRarity and the bar
            // setup, reads this card.
            _card = card;

            base.Init(layoutConfig);

            string levelText = LocalizationProvider.Localize("ID_CARD_SLOT_LEVEL");
            string rarityType = UICardUtility.GetLocalizedRarity(GetRarity());

            if (_ProgressBar != null)
            {
                _ProgressBar.ANIM_STATE_UPGRADABLE_LOOP = "LevelBarReadyLevelUp02";
            }

            SetText(_CardTypeText, rarityType + " " + LocalizationProvider.Localize("ID_CARD_SLOT_CARD"));
            SetText(_LevelText, levelText + " " + card.Level);
            SetupBar(card, _config.StartCount);

            // The card shows duplicates that were converted to currency too. For example, quantity
            // 5 with overflow 2 displays "+7".
            int cardAmount = layoutConfig.Treasure.GetQuantity() + _config.OverflowQuantity;
            SetupCard(card.Model.Icon, (int)card.Model.Cost, card.Model.RarityType, cardAmount, unlocked);
        }

        private GameplayCommon.RarityTypes GetRarity()
        {
            return _card.Model.RarityType;
        }

        private void SetupCard(string iconName, int cost, GameplayCommon.RarityTypes rarity, int amount, bool unlocked = false)
        {
            if (_characterCard == null)
            {
                _characterCard = UIPrefabsManager.Load<UICharacterCardView>("Hail/Cards/CharacterCard");
                _characterCard.transform.SetParent(_CardContainer.transform, false);
            }

            UICharacterCardView.CharConfig charConfig = new UICharacterCardView.CharConfig();

            charConfig.SpritePath = iconName;
            charConfig.Cost = cost;
            charConfig.Rarity = (int)rarity;
            charConfig.State = UICharacterCardView.State.ACTIVE;
            charConfig.SmallText = string.Empty;
            charConfig.MainText = unlocked ? LocalizationProvider.Localize("ID_CARD_SLOT_UNLOCKED") : "+" + amount;
            charConfig.MainTextColor = global::UI.UIColorsHelper.GetRarityColor(rarity).TextColor;
            charConfig.LabelColor = global::UI.UIColorsHelper.GetRarityColor(rarity).SecondaryColor;
            charConfig.ShowLabel = true;

            _characterCard.SetConfig(charConfig);
        }

        private void SetupBar(UserCard card, int amount)
        {
            // Requirements are taken for the next level (Level + 1). Together with the user's soft
            // currency, cast to int, they decide the bar state in SetBarState.
            int required = GamedataProvider.Gamedata.CardLevelRequirements.RequiredDuplicatesForLevel(card.Level + 1, card.Model.RarityType);
            int requiredCost = GamedataProvider.Gamedata.CardCostRequirements.RequiredSoftCurrencyForLevel(card.Level + 1, card.Model.RarityType);
            int userCurrency = (int)BELNEZA.Keystone.Services.ServiceLocator.Get<BELNEZA.Keystone.Services.IUserStatProvider>().UserStat.SoftCurrency;

            SetBarState(amount, required, requiredCost, userCurrency);
        }

        private bool IsMaxLevel(UserCard card)
        {
            int maxLevel = GamedataProvider.Gamedata.CardLevelRequirements.MaxLevelForRarity(card.Model.RarityType);
            int cardLevel = card.Level;

            return cardLevel >= maxLevel;
        }

        /// <summary>
        /// At max level the state is Max and the bar's denominator becomes the rarity's overdraft
        /// limit. Otherwise, enough duplicates give UpgradableLoop when currency covers the cost
        /// and Upgradable when it does not, and fewer stay Idle. For example, 12 of 10 with 500
        /// currency against a cost of 400 gives UpgradableLoop.
        /// </summary>
        private void SetBarState(int accumulated, int required, int cost, int userCurrency)
        {
            LoadoutSlotProgressBarController.BarState state = LoadoutSlotProgressBarController.BarState.Idle;

            if (IsMaxLevel(_card))
            {
                state = LoadoutSlotProgressBarController.BarState.Max;
                required = GamedataProvider.Gamedata.Constants.GetCardOverdraftLimitForRarity(_card.Model.RarityType);
            }
            else if (accumulated >= required)
            {
                if (userCurrency >= cost)
                {
                    state = LoadoutSlotProgressBarController.BarState.UpgradableLoop;
                }
                else
                {
                    state = LoadoutSlotProgressBarController.BarState.Upgradable;
                }
            }

            if (_ProgressBar != null)
            {
                _ProgressBar.Set(accumulated, required, state);
            }
        }

        protected override IEnumerator PlayAnimation(Action onComplete)
        {
            // Both branches overwrite this value. The next level's duplicate requirement is the
            // bar target below max level; at max level, or when the level table is null, the
            // overdraft limit is used instead.
            int required = 10;
            if ((GamedataProvider.Gamedata.CardLevelRequirements != null) && (IsMaxLevel(_card) == false))
            {
                required = GamedataProvider.Gamedata.CardLevelRequirements.RequiredDuplicatesForLevel(_card.Level + 1, _card.Model.RarityType);
            }
            else
            {
                required = GamedataProvider.Gamedata.Constants.GetCardOverdraftLimitForRarity(_card.Model.RarityType);
            }

            // The flag is polled once per frame. It is reused for the currency phase, so the
            // second wait passes at once when there is no overflow.
            bool done = false;

            // First add what was earned to whatever is currently there
            PlayBarAnimation(_config.StartCount, _config.EndCount, required, () =>
            {
                done = true;
            });

            if (_MaxStackObject != null)
            {
                // The max-stack marker is visible only when some duplicates overflowed.
                _MaxStackObject.alpha = _config.OverflowQuantity > 0 ? 1 : 0;
            }

            while (done == false)
            {
                yield return null;
            }

            // exchange those over duplicates for softcurrency in the UI
            if (_config.OverflowQuantity > 0)
            {
                done = false;
                int startSoftCurrency = _config.CurrentSoftCurrency;
                // The final total and the "+N" label are written first. AddRoutine then overwrites
                // the amount text each time its interpolated value changes.
                SetOverflowText();
                FadeBars();
                PlayAddAnimation(startSoftCurrency, startSoftCurrency + _config.OverflowSoftCurrency, () =>
                {
                    done = true;
                });
            }

            while (done == false)
            {
                yield return null;
            }

            if (onComplete != null)
            {
                onComplete();
            }
        }

        private void FadeBars()
        {
            // Fades the CanvasGroup on the progress bar's object out, and the currency container
            // in, over half a second each.
            UnityEngine.CanvasGroup group = _ProgressBar.GetComponent<UnityEngine.CanvasGroup>();

            LeanTween.alphaCanvas(group, 0, 0.5f);

            if ( _CurrencyContainer != null)
            {
                LeanTween.alphaCanvas(_CurrencyContainer, 1, 0.5f);
            }
        }

        private void PlayBarAnimation(int current, int target, int required, Action onComplete)
        {
            StartCoroutine(BarAddAnimation(current, target, required, onComplete));
        }

        /// <summary>
        /// Starts the bar's own fill animation and, alongside it, counts the "current/required"
        /// text up by linear interpolation over _TotalBarAnimationTime. It finishes only after both
        /// the timed loop and the bar's callback are done. For example, 3 to 9 with required 10
        /// shows "6/10" at half time.
        /// </summary>
        private IEnumerator BarAddAnimation(int current, int target, int required, Action onComplete)
        {
            bool animDone = false;
            int currentAmount = current;
            int lastAmount = current;
            float time = 0;
            _ProgressBar.Animate(target, required, LoadoutSlotProgressBarController.BarState.None, () =>
            {
                animDone = true;
            }, _TotalBarAnimationTime);

            while (time <= _TotalBarAnimationTime)
            {
                time += UnityEngine.Time.deltaTime;

                // The cast truncates, so the text reaches the target only once time reaches the
                // total. Lerp clamps its factor to 1, so the last frame never overshoots.
                currentAmount = (int)UnityEngine.Mathf.Lerp(current, target, time / _TotalBarAnimationTime);

                if (currentAmount != lastAmount)
                {
                    _ProgressBar.SetText(currentAmount + "/" + required);

                    // update for near the end if things go overly fast
                    if (currentAmount >= required)
                    {
                        // Once the count reaches the requirement while the bar is in None or Max,
                        // SetupBar recomputes the state from the current count, so the upgrade
                        // state appears during the count.
                        if (_ProgressBar.State == LoadoutSlotProgressBarController.BarState.None || _ProgressBar.State == LoadoutSlotProgressBarController.BarState.Max)
                        {
                            SetupBar(_card, currentAmount);
                        }
                    }
                }

                lastAmount = currentAmount;
                yield return null;
            }

            // Waits for the bar's own animation callback, which may end after the text loop.
            while (animDone == false)
            {
                yield return null;
            }


            if (onComplete != null)
            {
                onComplete();
            }
        }

        private void PlayAddAnimation(int current, int target, Action onComplete)
        {
            StartCoroutine(AddRoutine(current, target, onComplete));
        }

        private IEnumerator AddRoutine(int current, int target, Action onComplete)
        {
            int currentAmount = current;
            int lastAmount = current;
            float time = 0;
            // Counts the currency text from current to target over _ConversionAnimationTime and
            // writes it only when the truncated value changes.
            while (time <= _ConversionAnimationTime)
            {
                time += UnityEngine.Time.deltaTime;

                currentAmount = (int)UnityEngine.Mathf.Lerp(current, target, time / _ConversionAnimationTime);

                if (currentAmount != lastAmount && _AmountText != null)
                {
                    _AmountText.SetText(currentAmount.ToString(), false);
                }

                lastAmount = currentAmount;
                yield return null;
            }

            if (onComplete != null)
            {
                onComplete();
            }
        }

        private void SetOverflowText()
        {
            if (_AmountText != null)
            {
                _AmountText.SetText((_config.CurrentSoftCurrency + _config.OverflowSoftCurrency).ToString(), false);
            }

            if (_ConvertedAmountText != null)
            {
                _ConvertedAmountText.text = string.Format(
                    LocalizationProvider.Localize("ID_GLOBAL_EXTRA_GOLD_FORMAT"),
                    _config.OverflowSoftCurrency
                );
            }
        }

        public override void SkipIntro(Action onComplete)
        {
            // Stopping coroutines first keeps a running reveal from calling its callbacks after
            // the skip.
            StopAllCoroutines();
            PlayIdleAnim();
            base.SkipIntro(onComplete);
        }

        public override void SkipReveal(Action onComplete)
        {
            // The bar is halted and set straight to its EndCount state. The overflow visuals are
            // then applied without any count-up animation.
            StopAllCoroutines();
            _ProgressBar.Stop();
            SetupBar(_card, _config.EndCount);

            if (_config.OverflowQuantity > 0)
            {
                FadeBars();
                SetOverflowText();
            }

            base.SkipReveal(onComplete);
        }

        #endregion
    }
}
