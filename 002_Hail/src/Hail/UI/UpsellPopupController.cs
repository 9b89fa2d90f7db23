/*
 * Window that owns the two upsell views and chooses between them: UseOtherCurrency shows the
 * soft-currency popup with the shortfall, and any other state shows the go-to-store popup. Its
 * Close runs the completion callback given to Init before closing, so UpsellComplete and the store
 * button both report back to the caller.
 */
using System;
using static BELNEZA.Client.Consumables;
using BELNEZA.Client.Services;
using BELNEZA.Keystone.Services;
using UnityEngine;
using UI;

namespace Hail.UI
{
    public class UpsellPopupController : WindowController
    {
        public enum UpsellState
        {
            UseOtherCurrency,
            BuyHardCurrency
        }

        public UpsellPopup GoToStorePopup;
        public UpsellCurrencyPopup UpsellPopup;

        private UpsellState _currentState;
        private Action _onCompleteCallback;
        private bool _inStore;

        private IUserStatProvider _userStatProvider;

        protected IUserStatProvider UserStatProvider
        {
            get
            {
                // Looked up once on first use and cached.
                if (_userStatProvider == null)
                {
                    _userStatProvider = ServiceLocator.Get<IUserStatProvider>();
                }
                return _userStatProvider;
            }
        }

        protected virtual void Start()
        {
            base.Start();
        }

        public void Init(UpsellState upsellState, bool inStore, int cost, Action onComplete = null)
        {
            _currentState = upsellState;
            _onCompleteCallback = onComplete;
            _inStore = inStore;
            if (_currentState == UpsellState.UseOtherCurrency)
            {
                UpsellPopup.gameObject.SetActive(true);
                // Shortfall as a positive amount: with 30 soft currency and a cost of 100 this is
                // 70.
                int amount = Mathf.Abs((int)(UserStatProvider.UserStat.SoftCurrency - cost));
                Types type = Types.SoftCurrency;
                // onComplete also goes to the view, so the view's main button runs it too.
                UpsellPopup.Init(this, upsellState, type, amount, onComplete);
            }
            else
            {
                ShowGoToStore();
            }
        }

        public void ShowGoToStore()
        {
            _currentState = UpsellState.BuyHardCurrency;
            // OnStoreButtonClick becomes the view's callback, so its main button leads to the hard
            // currency store section.
            GoToStorePopup.Init(this, _currentState, Types.HardCurrency, 0, OnStoreButtonClick);
            GoToStorePopup.gameObject.SetActive(true);
        }

        public void OnStoreButtonClick()
        {
            WindowsManager.ShowLoading(LoadingViewType.UI);
            WindowsManager.GetLayerComponent<GlobalHudController>(UILayer.OVERLAY).GoToStoreSection(StoreController.Section.HardCurrency);
            // Close runs the caller's callback before every popup on the layer is closed.
            Close();
            WindowsManager.CloseAllOnLayer(UILayer.POPUP);
            WindowsManager.HideLoading(LoadingViewType.UI);
        }

        public void UpsellComplete()
        {
            Close();
        }

        public void Close()
        {
            if (_onCompleteCallback != null) _onCompleteCallback();
            base.Close();
        }
    }
}
