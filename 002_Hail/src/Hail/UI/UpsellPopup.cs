/*
 * Base upsell popup view. Init stores the controller, state, missing currency, amount and
 * callback, then SetUpPopup fills in the texts; subclasses override SetUpPopup. The main button
 * hides the popup and then runs the stored callback.
 */
using System;
using static BELNEZA.Client.Consumables;
using BELNEZA.Keystone.UI;
using TMPro;

namespace Hail.UI
{
    public class UpsellPopup : UIMonoBehaviour
    {
        public TextMeshProUGUI TitleText;
        public TextMeshProUGUI DialogueText;
        public ButtonBaseController Button;

        protected UpsellPopupController.UpsellState _currentState;
        protected Action _onCompleteCallback;
        protected Types _currencyMissing;
        protected int _amountMissing;
        protected UpsellPopupController _controller;

        public virtual void Init(UpsellPopupController controller, UpsellPopupController.UpsellState currentState, Types currencyType, int amountMissing, Action onComplete = null)
        {
            _controller = controller;
            _currentState = currentState;
            _currencyMissing = currencyType;
            _amountMissing = amountMissing;
            // A null onComplete keeps any callback set by an earlier Init rather than clearing it.
            if (onComplete != null) _onCompleteCallback = onComplete;
            SetUpPopup();
        }

        protected virtual void SetUpPopup()
        {
            // Only BuyHardCurrency sets texts here; other states leave them as they are.
            switch (_currentState)
            {
                case UpsellPopupController.UpsellState.BuyHardCurrency:
                    InitGoToStore();
                    break;
            }
        }

        private void InitGoToStore()
        {
            _currentState = UpsellPopupController.UpsellState.BuyHardCurrency;
            if (TitleText != null)
            {
                TitleText.text = LocalizationProvider.Localize("ID_4_3_UPSELL_GO_TO_STORE_TITLE");
            }
            if (DialogueText != null)
            {
                DialogueText.text = LocalizationProvider.Localize("ID_4_3_UPSELL_GO_TO_STORE_DESC");
            }
        }

        /// <summary>
        /// The view is hidden before the callback runs, so a callback that reopens it (as
        /// ShowGoToStore can) is not undone.
        /// </summary>
        public void OnMainButtonClick()
        {
            Exit();
            if (_onCompleteCallback != null) _onCompleteCallback();
        }

        /// <summary>
        /// Only deactivates this view; the owning controller window stays open.
        /// </summary>
        public virtual void Exit()
        {
            gameObject.SetActive(false);
        }
    }
}
