/*
 * Drives one store section panel. Init stores a ViewConfig and fills the header, description,
 * header image, expiry timer and info button right away, then rebuilds the product cells over
 * later frames in the InternalInit coroutine. Subclasses change the cell prefab, the product order
 * or the whole build by overriding DefaultCellPrefab, SortProducts and InternalInit. Callers can
 * poll Initialized to learn when the cells exist. The timer callback and the info tooltip read the
 * config stored by the latest Init.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone.Services;
using BELNEZA.Keystone.UI;
using BELNEZA.Client;

namespace Hail.UI
{
	public class StoreDisplayController : UIMonoBehaviour
	{
	    [SerializeField] private Animation _DisplayAnimation;
	
	    [SerializeField] private UIImage _HeaderImage;
	    [SerializeField] private TextMeshProUGUI _HeaderText;
	    [SerializeField] private TextMeshProUGUI _DescriptionText;
	    [SerializeField] private UIImage _BackgroundImage;

        [SerializeField] protected Transform _CellContainer;

        [SerializeField] private ButtonBaseController _InfoButton;

        // Timer. 
        [SerializeField] private global::UI.TimerWidgetController _Timer;

        private RectTransform _rectTransform;
        public RectTransform RectTransform
        {
            get
            {
                if (_rectTransform == null)
                {
                    _rectTransform = GetComponent<RectTransform>();
                }
                return _rectTransform;
            }
        }

        /// <summary>
        /// Used for every cell when a section has two or more products; a single product gets the
        /// large cell instead.
        /// </summary>
        protected virtual string DefaultCellPrefab
        {
            get { return "Hail/4.0_Store/StoreCellWidget"; }
        }

        private ViewConfig _config;
        public ViewConfig Config { get { return _config; } }

        /// <summary>
        /// False from each Init until that run's InternalInit ends, including runs with no products
        /// to build.
        /// </summary>
        public bool Initialized { get; private set; }

        private Coroutine _initRoutine;
        
	    /// <summary>
	    /// SetView reads config fields without a null check, so config is expected to be non-null
	    /// here. A build still running from an earlier Init is stopped, and the new run destroys
	    /// any cells that build had already added.
	    /// </summary>
	    public void Init(ViewConfig config)
	    {
            Initialized = false;
            _config = config;

            SetView();
            if (_initRoutine != null)
            {
                StopCoroutine(_initRoutine);
            }
            _initRoutine = StartCoroutine(InternalInit(config));
	    }

        protected virtual IEnumerator InternalInit(ViewConfig config)
        {
            yield return null;

            // Remove old cells.
            if (_CellContainer.childCount > 0)
            {
                for (int i = _CellContainer.childCount - 1; i >= 0; i--)
                {
                    Destroy(_CellContainer.GetChild(i).gameObject);
                }
            }

            // Destroy takes effect at the end of the frame, so this wait lets the old cells go
            // before new ones are parented.
            yield return null;

            // Create new configure cells.
            if (config != null && config.Products != null && config.Products.Count > 0)
            {
                // Sort
                var products = config.Products;
                // Sorts the config's own list in place, so config.Products keeps this order
                // afterwards.
                SortProducts(products);

                // Example: three products priced 20, 5 and 10 become three regular cells in the
                // order 5, 10, 20, added one per frame; exactly one product gets the large cell.
                if (products.Count > 1)
                {
                    for (int i = 0; i < products.Count; i++)
                    {
                        string cellPath = DefaultCellPrefab;
                        var storeCell = UIPrefabsManager.Load<StoreBaseCellController>(cellPath);
                        storeCell.transform.SetParent(_CellContainer, false);
                        storeCell.Init(products[i]);

                        yield return null;
                    }
                }
                else
                {
                    // Large cell
                    var storeCell = UIPrefabsManager.Load<StoreBaseCellController>("Hail/4.0_Store/StoreLargeCellWidget");
                    storeCell.transform.SetParent(_CellContainer, false);
                    storeCell.Init(products[0]);
                }
            }
            Initialized = true;
        }

        /// <summary>
        /// Each element is set only when it is assigned and its config value is non-empty;
        /// otherwise it keeps what it showed before, even from an earlier config.
        /// </summary>
        private void SetView()
        {
            if (_HeaderText != null && !string.IsNullOrEmpty(_config.HeaderTxt))
            {
                _HeaderText.text = LocalizationProvider.Localize(_config.HeaderTxt);
            }
            if (_DescriptionText != null && !string.IsNullOrEmpty(_config.DescriptionTxt))
            {
                _DescriptionText.text = LocalizationProvider.Localize(_config.DescriptionTxt);
            }
            if (_HeaderImage != null && !string.IsNullOrEmpty(_config.HeaderImagePath))
            {
                _HeaderImage.sprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/" + _config.HeaderImagePath);
            }
            // An ExpireTimestamp of zero or below, such as the default -1, leaves the timer as it
            // is; on expiry, the config's action runs one second later through TimerCallback.
            if (_Timer != null && _config.ExpireTimestamp > 0.0)
            {
                _Timer.Init(_config.ExpireTimestamp, () =>
                {
                    StartCoroutine(TimerCallback());
                });
            }
            if (_InfoButton != null)
            {
                // The button is hidden when there is no info text. Clearing listeners first keeps
                // repeated Init calls from stacking OnClickInfo handlers.
                _InfoButton.gameObject.SetActive(!string.IsNullOrEmpty(_config.InfoTxt));
                _InfoButton.onClick.RemoveAllListeners();
                _InfoButton.onClick.AddListener(OnClickInfo);
            }
        }

        public void OnClickShowProbabilities()
        {
            string url = GamedataManager.Instance.gdUrl;
            string activeLocale = LocalizationManager.Locale;
            // Keeps the game data URL up to its last slash and appends a probability page name for
            // the active locale.
            string link = url.Substring(0, url.LastIndexOf('/')) + "/probability_loc_" + activeLocale + ".html";
            Application.OpenURL(link);
        }

        public void OnClickInfo()
        {
            StartCoroutine(OpenTooltipRoutine());
        }

        private IEnumerator OpenTooltipRoutine()
        {
            var tooltip = UIPrefabsManager.Load<GlobalTooltipController>("Hail/Tooltips/GlobalTooltip");
            if (tooltip != null)
            {
                tooltip.YOffset = 10f;
                tooltip.Init(LocalizationProvider.Localize(_config.InfoTxt));

                // The tooltip is filled first and positioned one frame later, at the info button
                // or, when there is none, at this panel.
                yield return null;

                GlobalTooltipController.ShowStatsTooltip(tooltip,
                    _InfoButton == null ? transform.position : _InfoButton.transform.position, UILayer.DIALOGUE);
            }
        }

        protected virtual void SortProducts(List<StoreProduct> products)
        {
            // Sorts ascending by Price; List.Sort is not stable, so products with equal prices may
            // come out in any order.
            products.Sort((a, b) => a.Price.CompareTo(b.Price));
        }

        public virtual void OnIntroToStore()
        {
            if (_DisplayAnimation != null)
            {
                _DisplayAnimation.Play();
            }
        }

	    protected IEnumerator TimerCallback()
	    {
	        yield return new WaitForSeconds(1.0f);
	        if (_config.OnTimerExpired != null)
	        {
	            _config.OnTimerExpired();
	        }
	    }

        public void OnReturnToStore()
        {
        }

        public class ViewConfig
        {
            public Action OnTimerExpired;
            public string Prefab = string.Empty;
            public string HeaderTxt = string.Empty;
            public string DescriptionTxt = string.Empty;
            public string HeaderImagePath = string.Empty;
            public string BackgroundImagePath = string.Empty;
            public double ExpireTimestamp = -1.0;
            public List<StoreProduct> Products;
            public StoreController.Section Section;
            public string InfoTxt = string.Empty;
        }
	}
}
