/*
 * Reveals a non-card treasure such as currency. Init shows its description, the starting amount,
 * an item card reading "+quantity" and a small icon. PlayAnimation counts the amount text from
 * StartCount to EndCount over _TotalAnimationTime and then calls onComplete. SkipIntro and
 * SkipReveal stop the coroutines and jump to the idle animation or the final count.
 */
using System;
using System.Collections;
using BELNEZA.Keystone;
using UnityEngine;
using UnityEngine.UI;

namespace Hail.UI
{
    public sealed class TreasureRevealLayoutItem : TreasureRevealLayoutBase
    {
        #region Fields

        [SerializeField]
        private PulseTextController _AmountText;

        [SerializeField]
        private Image _ItemIcon;

        private UICardView _cardView;

        [SerializeField]
        private float _TotalAnimationTime = 1;

        #endregion

        #region Methods

        /// <summary>
        /// Returns 4 for soft currency, 5 for hard currency, and 0 for any other type or before a
        /// config exists.
        /// </summary>
        public override int GetFxId()
        {
            if (_config == null || _config.Treasure == null)
            {
                return 0;
            }

            if (_config.Treasure.ConsumableType() == BELNEZA.Client.Consumables.Types.SoftCurrency)
            {
                return 4;
            }
            else if (_config.Treasure.ConsumableType() == BELNEZA.Client.Consumables.Types.HardCurrency)
            {
                return 5;
            }

            return 0;
        }

        public override void Init(Config layoutConfig)
        {
            base.Init(layoutConfig);

            SetText(_CardTypeText, layoutConfig.Treasure.GetLocalizedDescription());
            if (_AmountText != null)
            {
                _AmountText.Text = layoutConfig.StartCount.ToString();
            }
            SetupCard(layoutConfig.Treasure.GetIcon(), layoutConfig.Treasure.GetQuantity());
            SetSmallIcon(layoutConfig.Treasure);
        }

        /// <summary>
        /// If there is no image, an empty path or a sprite that fails to load, the method returns
        /// and the current sprite stays unchanged.
        /// </summary>
        private void SetSmallIcon(BELNEZA.Client.Gamedata.IConsumable treasure)
        {
            if (_ItemIcon == null)
            {
                return;
            }

            string path = GetTreasureSmallIconPath(treasure);

            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            Sprite icon = UIPrefabsManager.LoadSprite(path);
            if (icon == null)
            {
                return;
            }

            _ItemIcon.sprite = icon;
        }

        private string GetTreasureSmallIconPath(BELNEZA.Client.Gamedata.IConsumable treasure)
        {
            string path = string.Empty;

            // The two currencies use fixed small-icon paths. Any other treasure derives its path
            // from its main icon, so "icon_a" becomes "icon_a_small".
            switch(treasure.ConsumableType())
            {
                case BELNEZA.Client.Consumables.Types.SoftCurrency:
                    path = "Hail/CommonIcons/Currency/pf_icon_sc_small";
                    break;

                case BELNEZA.Client.Consumables.Types.HardCurrency:
                    path = "Hail/CommonIcons/Currency/pf_icon_hc_small";
                    break;
                    
                default:
                    path = treasure.GetIcon() + "_small";
                    break;
            }

            return path;
        }

        private void SetupCard(string iconName, int amount)
        {
            // The item card prefab is created once under the card container and reused if Init
            // runs again.
            if (_cardView == null)
            {
                _cardView = UIPrefabsManager.Load<UICardView>("Hail/Cards/ItemCard");
                _cardView.transform.SetParent(_CardContainer.transform, false);
            }

            UICardView.Config viewConfig = new UICardView.Config();
            viewConfig.SpritePath = iconName;
            viewConfig.MainText = "+" + amount;
            viewConfig.FramePath = "card_frame_item";

            _cardView.SetConfig(viewConfig);
        }

        /// <summary>
        /// Waits frame by frame on the flag set by AddRoutine's callback before reporting
        /// completion.
        /// </summary>
        protected override IEnumerator PlayAnimation(Action onComplete)
        {
            bool done = false;
            PlayAddAnimation(_config.StartCount, _config.EndCount, () =>
            {
                done = true;
            });

            while(done == false)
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

        /// <summary>
        /// Counts the amount text linearly by truncating Lerp, and writes it only when the shown
        /// value changes. For example, 100 to 150 over 1 second shows 125 at 0.5 s. Lerp clamps its
        /// factor, so the final frames stay at the target.
        /// </summary>
        private IEnumerator AddRoutine(int current, int target, Action onComplete)
        {
            int currentAmount = current;
            int lastAmount = current;
            float time = 0;
            while (time <= _TotalAnimationTime)
            {
                time += UnityEngine.Time.deltaTime;

                currentAmount = (int)UnityEngine.Mathf.Lerp(current, target, time / _TotalAnimationTime);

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

        public override void SkipIntro(Action onComplete)
        {
            // Stopping coroutines first keeps a pending count from calling its callback after the
            // skip.
            StopAllCoroutines();
            PlayIdleAnim();
            base.SkipIntro(onComplete);
        }

        public override void SkipReveal(Action onComplete)
        {
            // Stops the count and writes EndCount directly, so the skipped reveal shows the final
            // amount.
            StopAllCoroutines();
            if (_AmountText != null)
            {
                _AmountText.SetText(_config.EndCount.ToString(), false);
            }
            
            base.SkipReveal(onComplete);
        }

        #endregion
    }
}
