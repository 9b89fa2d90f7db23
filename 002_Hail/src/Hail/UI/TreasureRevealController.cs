using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Keystone;

using UI;


using Gameplay;

namespace Hail.UI
{
    /// <summary>
    /// Drives one chest opening from Init to Close: merges and orders the rewards, shows each in
    /// turn while counting taps, then shows a summary and closes on a final tap. The toaster count
    /// and each layout's before/after quantity both rely on the merged list.
    /// </summary>
    public class TreasureRevealController : WindowController
    {
        ///DESCRIPTION
        /// Tap the screen to proceed to the next reward until you view your whole treasure.
        ///
        /// Steps that need to take place: ---------------------------------------------------------------
        /// 1. Init called from controller in order to bring treasure reveal. Init also contains configuration,
        /// which includes treasures, callback on reveal event(for each treasure) and Callback on complete event for when
        /// treasure viewing is done
        ///
        /// 2. on init the list of treasures is stored inside _treasures variable and toaster UI is spawned.
        /// Note: The toaster index is determined by the chest id of the config
        /// the FX variations are preloaded as well in order to allow spawning the toaster and card fly FX
        ///
        /// 3. Start reveal proccess - created a routine to handle each logic step. At the end of each routine - perform callback function
        ///
        /// 4. Play toaster intro animation and wait for it to complete
        ///
        /// 5. Show reward screen:
        ///     For each reward play event loop:
        ///         - play toaster reveal animation
        ///         - Set the card fly FX variation according to the layout
        ///         - Spawn layout with info depending on the reward type(card or item)
        ///         - wait for click event in order to proceed to the next reward
        ///         - play layout out animation
        ///  6. When all rewards were viewed, the screen will go into 'Summary' mode, displaying all rewards
        ///  gained with player in one horizontal list.
        ///  An animation will play to get them from out of screen to the middle of the screen
        ///  7. After tapping the screen the complete callback is performed and the screen closes
        /// -----------------------------------------------------------------------------------------------

        #region EDITOR EXPOSED VARIABLES
        #region Reward Reveal Logic

        [SerializeField] private float _InfoRevealAnimationTimeOffset = 0.50f;   //offset in seconds for reveal info animation
        [SerializeField] private float _IntervalTime = 0.50f;                    //offset in seconds between animations(reveal, move, idle etc.)
        #endregion

        #region Animation

        [SerializeField] private Animation _Animation;  
        #endregion

        #region Containers

        [SerializeField] private Transform _LayoutsContainer; //Container which holds the opening layouts (Item, Card)
        [SerializeField] private Transform _ChestContainer;   //Container which holds the toaster opening
        [SerializeField] private Transform _SummaryContainer; //Container which holds the summary card instances.
        #endregion

        #region Images

        [SerializeField] private Image[] _RarityImages; // colored by the rarity of the revealed reward
        #endregion

        #region FX

        [SerializeField] private UIFXController _CardFlyFX; //fx controller for card fly to idle pile
        #endregion

        #region Tournament Rewards held here for card up display

        [SerializeField] private GameObject _TournamentGroup = null;

        [SerializeField] private TextMeshProUGUI _TournamentWins = null;

        [SerializeField] private TextMeshProUGUI _TournamentName = null;
        #endregion

        #endregion
        #region CONSTSTATIC

        #region Animation consts

        //screen animation names
        private const string ANIM_SCREEN_CARD_INFO_IN = "Chest_CardInfo";
        private const string ANIM_SCREEN_SUMMARY_INTRO = "Chest_SummaryIntro";
        #endregion

        #region EC Prefixes

        private const string EC_PREFIX_CARD_FLY = "ec_ui_chest_card_fly_";
        #endregion

        #region Item Config Prefixes

        private const string TREASURE_CURRENCY_PREFIX = "belneza_currency_";
        private const string SOFT_CURRENCY_KEY = "belneza_currency_SoftCurrency";
        #endregion

        #endregion

        #region ChestReveal Inner Classes

        /// <summary>
        /// The configuration for the reveal opening
        /// </summary>
        public class TreasureRevealConfig
        {
            /// <summary>
            /// When false the treasures are shown in the order given. When true, non-card rewards
            /// come first in their incoming order, then cards by ascending rarity, and null entries
            /// are dropped.
            /// </summary>
            public bool SortTreasures = true;        //determines if the treasures should be separated into cards then items and sorted
            public List<TreasureConfig> Treasures;
            public Action<TreasureConfig, int> OnReveal;             // on treasure reveal callback
            public Action OnComplete;                // treasure reveal complete callback
            public int TournamentWins;
            public string TournamentName;
            public string ChestId = "bronze";    //the chest id to determine the toaster opening look
        }

        /// <summary>
        /// Wrapper for each treasure with the amount of times it was rewarded(for stacked rewards)
        /// </summary>
        public class TreasureConfig
        {
            /// <summary>
            /// Set from the consumable's GetQuantity at construction, and replaced by the merged
            /// total after CollapseDropsOfSameType.
            /// </summary>
            public int Count;                        //how much times the treasure was rewarded(there is a chance the same treasure will pop multiple times
            public IConsumable Treasure;             //the reward instance
            
            ///for item rewards of the same type that come back to back from the server (especially hard currency),
            ///there cannot be confusion in the reward screen of the quantity of the reward. Hence only the remainder
            ///quantity is calculated on a per-reward level, and the sum of the quantity is stored
            public int OverflowQuantity;
            public int OverflowSoftCurrency;

            /// <summary>
            /// A ProductDrop argument binds to this overload rather than the IConsumable one, so
            /// the overflow fields are always copied from it.
            /// </summary>
            public TreasureConfig(ProductDrop drop)
            {
                Treasure = drop;
                Count = Treasure.GetQuantity();

                OverflowQuantity = drop.OverflowQty;
                OverflowSoftCurrency = drop.OverflowCurrency;
            }

            /// <summary>
            /// Overflow fields stay zero for any consumable that is not a ProductDrop.
            /// </summary>
            public TreasureConfig(IConsumable consumable)
            {
                Treasure = consumable;
                Count = Treasure.GetQuantity();

                ProductDrop drop = consumable as ProductDrop;
                if (drop != null)
                {
                    OverflowQuantity = drop.OverflowQty;
                    OverflowSoftCurrency = drop.OverflowCurrency;
                }
            }
        }
        #endregion 

        // List here ofr iteration
        List<TreasureConfig> _treasures = new List<TreasureConfig>();
       
        /// <summary>
        /// Holds the total amount this chest adds for each reward id, counting down as each reward
        /// is revealed. Currency rewards with no id are keyed as the prefix plus the type name, and
        /// overflow soft currency is pooled under SOFT_CURRENCY_KEY.
        /// </summary>
        Dictionary<string, int> _itemsReceivedById = new Dictionary<string, int>();
        TreasureRevealToasterController _chestController = null;    //the toaster opening ui
        TreasureRevealConfig _config;                               //config sent in Init method    

        /// <summary>
        /// Set by OnTapScreen and read and cleared only inside RevealRoutine, so a tap taken before
        /// a wait starts is dropped when that wait clears the flag.
        /// </summary>
        bool _screenTapped = false;                                 //flag that represents if the player tapped the screen thus bring next reward



        //coroutines that represents each animation sequence
        IEnumerator _introRoutine;
        /// <summary>
        /// Kept so that SkipToEnd can stop the reveal coroutine that is running.
        /// </summary>
        IEnumerator _revealRoutine;
 
        #region -Base methods------------------------------------------------------------------------------

        /// <summary>
        /// This method set the reward ui and starting animations
        /// </summary>
        /// <param name="config"></param>
        public void Init(TreasureRevealConfig config)
        {
            // Cleared before the null check, so Init(null) still empties the state left by an
            // earlier call but starts no reveal.
            _treasures.Clear();
            _itemsReceivedById.Clear();

            if (config == null)
            {
                return;
            }

            _config = config;

            if (_config.SortTreasures)
            {
                // SortTreasures replaces _treasures with a new list, so the caller's list is never
                // changed by the merge that follows.
                SortTreasures(_config.Treasures);
            }
            else
            {
                _treasures = new List<TreasureConfig>();
                _treasures.AddRange(_config.Treasures);
            }

            // Replaces the dictionary that was cleared at the top, so any earlier reference to it
            // no longer sees updates.
            _itemsReceivedById = new Dictionary<string, int>();


            //Initiate the toaster
            int toasterIndex = TreasureRevealToasterController.GetToasterNumber(config.ChestId);
            // The toaster prefab, its idle, intro and pop FX, and its look all come from the same
            // index given by the chest id.
            string toasterPath = "Hail/2.0_MainHub/ChestPrefabs/pf_reveal_toaster_" + toasterIndex;
            _chestController = UIPrefabsManager.Load<TreasureRevealToasterController>(toasterPath);
            if (_chestController != null)
            {
                ExpandToParent(_ChestContainer, _chestController.GetComponent<RectTransform>());
                _chestController.Init(config.ChestId);
            }

            //Load visual FX

            UIPrefabsManager.Load("hail/2.0_mainhub/chestopeninglayouts/chestopeningitemlayout");
            UIPrefabsManager.Load("hail/cards/itemcard");


            // Card fly variants 0 to 5 are loaded ahead of time because SetFxType picks one per
            // layout while the reveal is running.
            FXManager.Instance.PreloadFX(EC_PREFIX_CARD_FLY + "0", BELNEZA.AssetManager.AssetStorage.TEMPORARY);
            FXManager.Instance.PreloadFX(EC_PREFIX_CARD_FLY + "1", BELNEZA.AssetManager.AssetStorage.TEMPORARY);
            FXManager.Instance.PreloadFX(EC_PREFIX_CARD_FLY + "2", BELNEZA.AssetManager.AssetStorage.TEMPORARY);
            FXManager.Instance.PreloadFX(EC_PREFIX_CARD_FLY + "3", BELNEZA.AssetManager.AssetStorage.TEMPORARY);
            FXManager.Instance.PreloadFX(EC_PREFIX_CARD_FLY + "4", BELNEZA.AssetManager.AssetStorage.TEMPORARY);
            FXManager.Instance.PreloadFX(EC_PREFIX_CARD_FLY + "5", BELNEZA.AssetManager.AssetStorage.TEMPORARY);

            string ecBase = "ec_ui_chest_idle_toaster_";
            FXManager.Instance.PreloadFX(ecBase + toasterIndex, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
            ecBase = "ec_ui_chest_intro_toaster_";
            FXManager.Instance.PreloadFX(ecBase + toasterIndex, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
            ecBase = "ec_ui_chest_pop_toaster_";
            FXManager.Instance.PreloadFX(ecBase + toasterIndex, BELNEZA.AssetManager.AssetStorage.TEMPORARY);

            // Order matters: duplicates are merged first, then the totals are counted over the
            // merged list, and only then is the toaster drop count set from the final count.
            CollapseDropsOfSameType();
            CheckTreasureAmountsReceived();
            SetView();
            SetTournamentView();

            // The reveal waits one frame; see PreloadTime.
            StartCoroutine(PreloadTime());
        }

        private void SetView()
        {
            UpdateDropCount(_treasures.Count, false);
        }

        private IEnumerator PreloadTime()
        {
            yield return new WaitForEndOfFrame();
            //wait for the loading to complete the first frame.
            //otherwise the animations may not go off and idle bugs may occur
            PlayReveal();
        }


        /// <summary>
        /// If any tournament reference is missing, the group keeps whatever active state it had in
        /// the scene. An empty tournament name hides the group.
        /// </summary>
        private void SetTournamentView()
        {
            if (_config == null)
            {
                return;
            }

            if (_TournamentGroup == null)
            {
                return;
            }
            if (_TournamentWins == null)
            {
                return;
            }
            if (_TournamentName == null)
            {
                return;
            }

            if (String.IsNullOrEmpty(_config.TournamentName))
            {
                _TournamentGroup.SetActive(false);
            }
            else
            {
                _TournamentGroup.SetActive(true);

                _TournamentWins.text = _config.TournamentWins.ToString();
                _TournamentName.text = _config.TournamentName;
            }
        }

        private void PlayReveal()
        {
            // The completion delegate reads _config.OnComplete when it runs, not when it is
            // created, so a later Init that replaces _config changes which callback fires.
            StartCoroutine(RevealRoutine(_config.OnReveal, delegate
            {
                if (_config.OnComplete != null)
                {
                    _config.OnComplete();
                }
            }));
        }

        /// <summary>
        /// The reveal routine. at the end of each cycle - perform the equation callback and continue the reveal
        /// </summary>
        /// <param name="onReveal"></param>
        /// <param name="onComplete"></param>
        /// <returns></returns>
        private IEnumerator RevealRoutine(Action<TreasureConfig, int> onReveal, Action onComplete)
        {
            // This uses _chestController without a null check, although Init allows a failed
            // toaster load.
            bool waitForAnim = true;

            _chestController.PlayIntroAnimation(delegate
            {
                waitForAnim = false;
            });
            while (waitForAnim)
            {
                yield return null;
            }

            bool allowSkip = true;

            // For each reward the order is: the intro (skippable with a tap), the OnReveal
            // callback, the reveal (skippable with a tap), a required tap, then the outro starts
            // without waiting while the next reward begins.
            for (int i = 0; i < _treasures.Count; i++)
            {
                // Clears any tap left from the previous reward so that it does not skip this
                // reward's intro.
                _screenTapped = false;
                allowSkip = true;

                //Reset flag
                TreasureConfig treasure = _treasures[i];
                TreasureRevealLayoutBase layout = CreateLayout(treasure);

                // Also chooses the card fly FX variant from the layout type, falling back to
                // variant 0 when no FX exists for that id.
                SetFxType(layout.GetFxId());

                GameplayCommon.RarityTypes rarity = GetRarityType(treasure.Treasure);

                //We'll be unable to skip the Legendaries
                if (rarity == GameplayCommon.RarityTypes.Legendary)
                {
                    // For Legendary cards taps are still taken and cleared during the intro and
                    // reveal but never skip them. Only the tap after the reveal moves on.
                    allowSkip = false;
                }

                for (int a = 0; a < _RarityImages.Length; a++)
                {
                    if (_RarityImages[a] != null)
                    {
                        _RarityImages[a].color = UIColorsHelper.GetRarityColor(rarity).ImageColor;
                    }
                }


                waitForAnim = true;
                // dropsLeft is the number still hidden after this one. For example, with 5
                // treasures, the first reveal gives 4.
                _introRoutine = PlayRevealIntro(layout, _treasures.Count - (i + 1), delegate
                {
                    waitForAnim = false;
                });
                StartCoroutine(_introRoutine);

                UpdateDropCount((_treasures.Count - (i + 1)), true);

                while (waitForAnim)
                {
                    if (_screenTapped)
                    {
                        _screenTapped = false;

                        if (allowSkip)
                        {
                            SkipToReveal(layout);
                            waitForAnim = false;
                        }
                    }
                    yield return null;
                }

                if (onReveal != null)
                {
                    // The second argument is always 0 here.
                    onReveal(treasure, 0);
                }

                waitForAnim = true;
                _revealRoutine = PlayCardReveal(layout, delegate
                {
                    waitForAnim = false;
                });
                StartCoroutine(_revealRoutine);

                while (waitForAnim)
                {
                    if (_screenTapped)
                    {
                        _screenTapped = false;

                        if (allowSkip)
                        {
                            // SkipToEnd stops the coroutine, so the completion delegate of
                            // PlayCardReveal never runs; this line ends the wait instead.
                            SkipToEnd(layout);
                            waitForAnim = false;
                        }
                    }
                    yield return null;
                }

                _screenTapped = false;
                //wait for click and go to the next treasure
                while (_screenTapped == false)
                {
                    yield return null;
                }

                // The old layout is destroyed once its outro ends, while the next reward's layout
                // is already being built.
                StartCoroutine(PlayRevealOutro(layout, delegate
                {
                    Destroy(layout.gameObject);
                }));

                _screenTapped = false;
                waitForAnim = false;
            }

            //Prepare the Summary UI and play a scrolling animation
            waitForAnim = true;
            // If _Animation is null, SetupSummary never calls this callback, and the loop below
            // keeps waiting.
            SetupSummary(_treasures, delegate {
                waitForAnim = false;
            });
            while (waitForAnim) {
                yield return null;
            }

            _screenTapped = false;
            //wait for click and go summary closing action
            while (_screenTapped == false) {
                yield return null;
            }

            if (onComplete != null)
            {
                onComplete();
            }

            // OnComplete runs before Close, so the callback still sees the window open.
            Close();
        }

        /// <summary>
        /// stops the coroutine and play animation instantly(in order to continue by option)
        /// </summary>
        private void SkipToReveal(TreasureRevealLayoutBase layout)
        {
            if (_introRoutine != null)
            {
                // Stops only the outer coroutine. Any animation coroutine it started on the layout
                // or the screen keeps running unless it is forced below.
                StopCoroutine(_introRoutine);
                _introRoutine = null;
            }

            AnimationState screenAnim = _Animation[ANIM_SCREEN_CARD_INFO_IN];
            if (screenAnim != null)
            {
                // Moves the card info clip to its last frame so the screen matches a finished
                // intro.
                screenAnim.normalizedTime = 1.0f;
            }

            layout.SkipIntro();
        }

        /// <summary>
        /// stops the coroutine and play animation instantly(in order to continue by option)
        /// </summary>
        private void SkipToEnd(TreasureRevealLayoutBase layout)
        {
            if (_revealRoutine != null)
            {
                StopCoroutine(_revealRoutine);
                // This clears _introRoutine, not _revealRoutine, so _revealRoutine keeps a
                // reference to the stopped coroutine.
                _introRoutine = null;
            }

            layout.SkipReveal();
        }


        /// <summary>
        /// Plays toaster reveal animation, the card info animation and the layout intro
        /// </summary>
        /// <param name="layout">the layout of the current treasure</param>
        /// <param name="dropsLeft">how many treasures are left in the list</param>
        /// <param name="onComplete">callback which triggered when complete</param>
        /// <returns></returns>
        private IEnumerator PlayRevealIntro(TreasureRevealLayoutBase layout, int dropsLeft, Action onComplete)
        {
            bool waitForAnim = false;

            _chestController.PlayRevealAnimation();

            ///ANIMATION 2: Setup the new card to reveal, and
            //play the card info animation. Then await the give card to become interactible,
            //As mentioned it is done with a delay in favor of making this more interesting.
            waitForAnim = true;
			PlayAnimationWithOptions(_Animation, ANIM_SCREEN_CARD_INFO_IN, false, delegate {
                waitForAnim = false;
            });

            // The layout animates in this many seconds after the card info clip starts, and the
            // clip is not awaited; waitForAnim is set again for the layout before anything reads
            // it.
            yield return new WaitForSeconds(_InfoRevealAnimationTimeOffset);
            waitForAnim = true;
            // If the layout has no Animation, AnimateIn never calls back, so this wait only ends
            // through a skip.
            layout.AnimateIn(delegate {
                waitForAnim = false;
            });
            while (waitForAnim)
            {
                yield return null;
            }

            if (onComplete != null)
            {
                onComplete();
            }
        }

        /// <summary>
        /// Plays the layout reveal animation sequence
        /// </summary>
        /// <param name="layout"></param>
        /// <param name="onComplete"></param>
        /// <returns></returns>
        private IEnumerator PlayCardReveal(TreasureRevealLayoutBase layout, Action onComplete)
        {
            bool waitForAnim = true;
            layout.AnimateReveal(delegate {
                waitForAnim = false;
            });
            while (waitForAnim)
            {
                yield return null;
            }

            if (onComplete != null)
            {
                onComplete();
            }
        }

        /// <summary>
        /// Plays the layout outro animation.
        /// </summary>
        /// <param name="layout"></param>
        /// <param name="onComplete"></param>
        /// <returns></returns>
        private IEnumerator PlayRevealOutro(TreasureRevealLayoutBase layout, Action onComplete)
        {
            bool waitForAnim = true;
            layout.AnimateOut(delegate {
                waitForAnim = false;
            });
            while (waitForAnim)
            {
                yield return null;
            }

            if (onComplete != null)
            {
                onComplete();
            }

        }

        #endregion --------------------------------------------------------------------------------------

        private void SetFxType(int id)
        {
            string ecLayoutCardRoot = EC_PREFIX_CARD_FLY + id;
            if (_CardFlyFX != null)
            {
                // Falls back to variant 0 when the layout's FX id has no matching effect.
                if (UIFXController.ECExists(ecLayoutCardRoot))
                {
                    _CardFlyFX.ECString = ecLayoutCardRoot;
                }
                else
                {
                    _CardFlyFX.ECString = EC_PREFIX_CARD_FLY + "0";
                }
            }
        }

        private void UpdateDropCount(int count, bool animate)
        {
            if (_chestController != null)
            {
                _chestController.SetDropAmount(count, animate);
            }
        }

        /// <summary>
        /// Play animation with queue option and optional animation callback action
        /// </summary>
        /// <param name="animator"></param>
        /// <param name="animName"></param>
        /// <param name="queued">true to play animation in queue</param>
        /// <param name="callback">callback action when animation is over</param>
        private void PlayAnimationWithOptions(Animation animator, string animName, bool queued, Action callback)
        {
			// With no animator the callback runs at once, so a caller that waits on it does not
			// hang.
			if (animator == null)
			{
				if (callback != null)
				{
					callback();
				}
				return;
			}

            if (callback != null)
            {
                // When a callback is given, the queued flag is ignored.
                StartCoroutine(animator.PlayWithCallback(animName, delegate
                {
                    callback();
                }));
            }
            else
            {
                if (animator.isPlaying && queued)
                {
                    animator.PlayQueued(animName);
                }
                else
                {
                    animator.Play(animName);
                }
            }
        }

        /// <summary>
        /// Create the layout view depending on iconsumable type
        /// </summary>
        /// <param name="treasure"></param>
        /// <returns></returns>
        private TreasureRevealLayoutBase CreateLayout(TreasureConfig treasure)
        {
            string prefabPath = string.Empty;
            IConsumable drop = treasure.Treasure;

            TreasureRevealLayoutBase.Config config = new TreasureRevealLayoutBase.Config();
            config.Treasure = treasure.Treasure;

            // copies is the amount the player held before this reward. It is the current total
            // minus the amount from this chest not yet shown. For example, 100 gold now with 30
            // still pending gives a start of 70 and an end of 70 plus Count.
            int copies = 0;
            string treasureId = drop.GetID();
            if (string.IsNullOrEmpty(treasureId))
            {
                treasureId = TREASURE_CURRENCY_PREFIX + drop.ConsumableType().ToString();
            }

            if (_itemsReceivedById.ContainsKey(treasureId))
            {
                // The pending amount is reduced after it is read, so a later reward with the same
                // id starts from a higher baseline.
                copies = GetQuantityForItem(drop) - _itemsReceivedById[treasureId];
                _itemsReceivedById[treasureId] -= treasure.Count;
            }

            // The soft currency baseline is worked out the same way from the pooled overflow key.
            if (treasure.OverflowSoftCurrency > 0 && _itemsReceivedById.ContainsKey(SOFT_CURRENCY_KEY))
            {
                config.CurrentSoftCurrency = GetQuantyForConsumableType(Consumables.Types.SoftCurrency) - _itemsReceivedById[SOFT_CURRENCY_KEY];
                _itemsReceivedById[SOFT_CURRENCY_KEY] -= treasure.OverflowSoftCurrency;
            }

            // Kept at 0 or more: when the client's total is lower than the pending amount (or
            // unknown, giving 0), the count starts at zero.
            if (copies < 0)
            {
                copies = 0;
            }

            config.StartCount = copies;
            config.EndCount = copies + treasure.Count;

            config.OverflowQuantity = treasure.OverflowQuantity;
            config.OverflowSoftCurrency = treasure.OverflowSoftCurrency;

            switch (treasure.Treasure.ConsumableType())
            {
                case Consumables.Types.Card:
                    {
                        prefabPath = "Hail/2.0_MainHub/ChestOpeningLayouts/ChestOpeningCardLayout";
                        break;
                    }
                default:
                    {
                        prefabPath = "Hail/2.0_MainHub/ChestOpeningLayouts/ChestOpeningItemLayout";
                        break;
                    }
            }

            TreasureRevealLayoutBase layout = UIPrefabsManager.Load<TreasureRevealLayoutBase>(prefabPath);
            layout.transform.SetParent(_LayoutsContainer, false);
            layout.Init(config);

            return layout;
        }


        public void OnTapScreen()
        {
            _screenTapped = true;
        }


        #region Summary Rewards

        /// <summary>
        /// Item cards and character cards are added in _treasures order. A card with no card model
        /// is left out of the summary.
        /// </summary>
        private void SetupSummary(List<TreasureConfig> treasures, Action onIntroAnimationComplete)
        {
            for (int i = 0; i < treasures.Count; i++)
            {
                IConsumable drop = treasures[i].Treasure;

                switch (drop.ConsumableType()) {
                    case Consumables.Types.Card: {
                        CreateCharacterCard(treasures[i]);
                        break;
                    }
                    case Consumables.Types.SoftCurrency: 
                    case Consumables.Types.HardCurrency: {
                        CreateItemCard(treasures[i]);
                        break;
                    }
                    default: {
                        CreateItemCard(treasures[i]);
                        break;
                    }
                }
            }

			if (_Animation != null) {
				StartCoroutine(_Animation.PlayWithCallback(ANIM_SCREEN_SUMMARY_INTRO, onIntroAnimationComplete));
			}

            if (_chestController != null)
            {
                _chestController.PlayOutroAnimation();
            }
        }

        private void CreateItemCard(TreasureConfig item)
        {
            UICardView treasureCard = UIPrefabsManager.Load<UICardView>("Hail/Cards/ItemCard");
            treasureCard.transform.SetParent(_SummaryContainer, false);

            // Fill Image from item DropSource
            UICardView.Config cardConfig = new UICardView.Config();
            cardConfig.SpritePath = item.Treasure.GetIcon();
            // The summary shows the full quantity plus overflow. For example, a quantity of 50
            // with 20 overflow shows "+70".
            cardConfig.MainText = "+" + (item.Treasure.GetQuantity() + item.OverflowQuantity);
            cardConfig.FramePath = "card_frame_item";

            treasureCard.SetConfig(cardConfig);
        }

        private void CreateCharacterCard(TreasureConfig item)
        {
            // This lookup uses GamedataProvider, while SortTreasures uses GamedataManager.
            CardModel cardModel = GamedataProvider.Gamedata.Cards.GetCardModelByID(item.Treasure.GetID());

            if (cardModel == null)
            {
                return;
            }

            UICharacterCardView characterCard = UIPrefabsManager.Load<UICharacterCardView>("Hail/Cards/CharacterCard");
            characterCard.transform.SetParent(_SummaryContainer, false);

            // Fill card data from UserCard
            UICharacterCardView.CharConfig cardConfig = new UICharacterCardView.CharConfig();
            cardConfig.SpritePath = cardModel.Icon;
            cardConfig.Cost = (int)cardModel.Cost;
            cardConfig.Rarity = (int)cardModel.Rarity;
            cardConfig.State = UICharacterCardView.State.ACTIVE;
            cardConfig.SmallText = item.Treasure.GetLocalizedName();
            cardConfig.MainText = "+" + (item.Treasure.GetQuantity() + item.OverflowQuantity);
            cardConfig.MainTextColor = UIColorsHelper.GetRarityColor(cardModel.RarityType).TextColor;
            cardConfig.LabelColor = UIColorsHelper.GetRarityColor(cardModel.RarityType).SecondaryColor;
            cardConfig.ShowLabel = true;

            characterCard.SetConfig(cardConfig);
        }
        #endregion Summary Rewards

        /// <summary>
        /// Resign the anchors, size etc. of the child to fill the parent, and assign it as its child.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="childRt"></param>
        private void ExpandToParent(Transform parent, RectTransform childRt)
        {
            childRt.transform.SetParent(parent, false);
            childRt.anchorMin = Vector2.zero;
            childRt.anchorMax = Vector2.one;
            childRt.sizeDelta = Vector2.zero;
            childRt.anchoredPosition = Vector2.zero;
        }


        #region REWARD method

        /// <summary>
        /// Create independent reward lists of cards and of non cards,
        /// sort and combine the lists in order to have a list of rewards
        /// which begins with non card rewards, and display the card rewards
        /// accordingly by rarity.
        /// </summary>
        /// <param name="treasures"></param>
        private void SortTreasures(List<TreasureConfig> treasures)
        {
            _treasures = new List<TreasureConfig>();

            List<TreasureConfig> cards = new List<TreasureConfig>();
            List<TreasureConfig> otherRewards = new List<TreasureConfig>();

            for (int i = 0; i < treasures.Count; i++)
            {
                if (treasures[i] == null || treasures[i].Treasure == null)
                {
                    Debug.LogError("Invalid treasure " + i);
                    continue;
                }

                if (treasures[i].Treasure.ConsumableType() == Consumables.Types.Card)
                {
                    cards.Add(treasures[i]);
                }
                else
                {
                    otherRewards.Add(treasures[i]);
                }
            }
            _treasures.AddRange(otherRewards);

            //sort by rarities
            cards.Sort(delegate (TreasureConfig a, TreasureConfig b)
            {
                string id1 = a.Treasure.GetID();
                string id2 = b.Treasure.GetID();
                CardModel cardModel1 = GamedataManager.Instance.Gamedata.Cards.GetCardModelByID(id1);
                CardModel cardModel2 = GamedataManager.Instance.Gamedata.Cards.GetCardModelByID(id2);
                return cardModel1.Rarity.CompareTo(cardModel2.Rarity);
            });

            _treasures.AddRange(cards);

        }

        /// <summary>
        /// Must run after CollapseDropsOfSameType, because it sums Count for each id as the
        /// baseline that CreateLayout counts down.
        /// </summary>
        private void CheckTreasureAmountsReceived()
        {
            for (int i = 0; i < _treasures.Count; i++)
            {
                TreasureConfig config = _treasures[i];
                string treasureId = config.Treasure.GetID();
                if (string.IsNullOrEmpty(treasureId))
                {
                    treasureId = TREASURE_CURRENCY_PREFIX + config.Treasure.ConsumableType().ToString();
                }

                if (config.OverflowSoftCurrency > 0)
                {
                    AddToItemsReceived(SOFT_CURRENCY_KEY, config.OverflowSoftCurrency);
                }
                AddToItemsReceived(treasureId, config.Count);
            }
        }

        private void AddToItemsReceived(string treasureId, int amount)
        {
            if (_itemsReceivedById.ContainsKey(treasureId))
            {
                _itemsReceivedById[treasureId] += amount;
            }
            else
            {
                _itemsReceivedById.Add(treasureId, amount);
            }
        }

        /// <summary>
        /// Collapses drops of the same type accessing through the list; Has to be invoked
        /// before the drop count of the toaster is set in order to determine the number of drops in
        /// the beginning of the step
        /// </summary>
        private void CollapseDropsOfSameType()
        {
            for (int i = 0; i < _treasures.Count; i++)
            {
                TreasureConfig firstConfig = _treasures[i];

                string firstId = GetTreasureId(firstConfig);

                ///look for same type rewards ahead of the list
                int count = _treasures[i].Count;
                int overflowQuantity = firstConfig.OverflowQuantity;
                int overflowSoftCurrency = firstConfig.OverflowSoftCurrency;
                    
                for (int j = _treasures.Count - 1; j > i; j--)
                {
                    if (GetTreasureId(_treasures[j]).Equals(firstId))
                    {
                        //found a repeating reward
                        count += _treasures[j].Count;
                        overflowQuantity += _treasures[j].OverflowQuantity;
                        overflowSoftCurrency += _treasures[j].OverflowSoftCurrency;

                        _treasures.RemoveAt(j);
                    }
                }

                // Replaces the treasure with a new ProductDrop whose Quantity is the merged
                // total, as is Count below. The summary therefore shows the merged quantity
                // plus the merged overflow.
                ProductDrop drop = new ProductDrop();
                drop.Key = _treasures[i].Treasure.GetID();
                drop.Type = (int)_treasures[i].Treasure.ConsumableType();
                drop.Quantity = count;

                drop.OverflowQty = overflowQuantity;
                drop.OverflowCurrency = overflowSoftCurrency;
                
                _treasures[i].Treasure = drop;
                _treasures[i].Count = count;
            }
        }

        private string GetTreasureId(TreasureConfig treasure)
        {
            string id = treasure.Treasure.GetID();
            if (string.IsNullOrEmpty(id))
            {
                id = TREASURE_CURRENCY_PREFIX + treasure.Treasure.ConsumableType().ToString();
            }
            return id;
        }


        /// <summary>
        /// Gets the correct rarity corresponding to the Consumable input.
        /// </summary>
        /// <param name="consumable"></param>
        /// <returns></returns>
        public GameplayCommon.RarityTypes GetRarityType(IConsumable consumable)
        {
            // Without client stats every reward is treated as Common, so a Legendary card could
            // then be skipped.
            if (ClientManager.Instance == null || ClientManager.Instance.UserStat == null)
            {
                return GameplayCommon.RarityTypes.Common;
            }

            GameplayCommon.RarityTypes rarity = GameplayCommon.RarityTypes.Common;

            switch (consumable.ConsumableType())
            {
                case Consumables.Types.Card:
                    {
                        // Rarity comes from the user's copy of the card. A card the user does not
                        // own falls back to Common.
                        UserCard userCard = CardManager.Instance.GetUserCardById(consumable.GetID());
                        if (userCard != null)
                        {
                            rarity = userCard.Model.RarityType;
                        }
                        break;
                    }
                default:
                    {
                        rarity = GameplayCommon.RarityTypes.Common;
                        break;
                    }
            }

            return rarity;
        }
        /// <summary>
        /// Gets the correct quantity corresponding to the Consumable input. Note that for repeating drops, it returns the max.
        /// </summary>
        /// <param name="consumable"></param>
        /// <returns></returns>
        public int GetQuantityForItem(IConsumable consumable)
        {
            // Without client stats this returns the drop's own quantity instead of the user's
            // total.
            if (ClientManager.Instance == null || ClientManager.Instance.UserStat == null)
            {
                return consumable.GetQuantity();
            }

            int quantity = 0;
            // Types not listed give 0, so CreateLayout shows them counting up from zero.
            switch (consumable.ConsumableType())
            {
                case Consumables.Types.Card:
                {
                    UserCard userCard = CardManager.Instance.GetUserCardById(consumable.GetID());
                    if (userCard != null)
                    {
                        quantity = userCard.Accumulated;
                    }
                    break;
                }
                case Consumables.Types.TeamXP:
                case Consumables.Types.SoftCurrency:
                case Consumables.Types.HardCurrency:
                case Consumables.Types.GuildXP:
            {
                    quantity = GetQuantyForConsumableType(consumable.ConsumableType());
                    break;
                }
            }
            return quantity;
        }

        /// <summary>
        /// Gets the correct quantity corresponding to the Consumables input. Note that for repeating drops, it returns the max.
        /// </summary>
        public int GetQuantyForConsumableType(Consumables.Types consumableTypes)
        {
            int quantity = 0;
            switch (consumableTypes)
            {
                case Consumables.Types.SoftCurrency:
                    {
                        // Casting to int truncates the value and can overflow for very large
                        // balances.
                        quantity = (int)ClientManager.Instance.UserStat.SoftCurrency;
                        break;
                    }
                case Consumables.Types.HardCurrency:
                    {
                        quantity = ClientManager.Instance.UserStat.TotalPremiumCurrency;
                        break;
                    }
                case Consumables.Types.GuildXP:
                    {
                        quantity = GuildTabController.GetGuildXp();
                        break;
                    }
				case Consumables.Types.TeamXP:
					{
                        quantity = (int)ClientManager.Instance.UserStat.XP;
						break;
					}
            }
            return quantity;
        }
        #endregion
    }
}
