/*
 * Hosts the news slideshow. Init builds one tab cell per loadable ad config and one pip per cell.
 * It then auto-advances every news_slideshow_interval seconds while there is more than one tab.
 * The scroll tab view calls back through the delegate methods to fetch the tabs and the default
 * index, and through OnTabChange to keep the pips in sync. _play gates the slideshow loop:
 * OnDisable clears it and OnEnable restarts the loop.
 */
using System.Collections;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Keystone.UI;
using BELNEZA.Keystone.UI.UnityCanvas;
using UnityEngine;

namespace Hail.UI
{
    public class VisualAdsTabsController : ScrollViewCell, ITabViewDelegate, ITabViewListener
    {
        [SerializeField] private ScrollTabView _TabView;
        [SerializeField] private Transform _PipsContainer;
        
        [SerializeField] private CanvasGroup _canvasGroup;

        private List<TabViewCell> _cells = new List<TabViewCell>();
        private List<CheckboxWidgetController> _pips = new List<CheckboxWidgetController>();

        private bool _play;

        /// <summary>
        /// Kept disabled until Init assigns the delegate and listener.
        /// </summary>
        private void Awake()
        {
            if (_TabView != null)
            {
                _TabView.enabled = false;
            }
        }

        private void OnEnable()
        {
            if (!_play)
                StartSlideshow();
        }

        private void OnDisable()
        {
            _play = false;
        }

        public void Init(List<VisualAdsCellController.VisualAdConfig> ads)
        {
            if (_TabView != null)
            {
                _TabView.TabViewDelegate = this;
                _TabView.AddListener(this);
                _TabView.enabled = true;

                CreateTabs(ads);
                CreatePips(_cells.Count);

                StartSlideshow();
            }
        }

        /// <summary>
        /// The default of -1 means that a missing constant disables the slideshow, as does having
        /// one tab or none. Before the loop starts, the view is re-snapped to the current tab.
        /// </summary>
        private void StartSlideshow()
        {
            float interval = GamedataProvider.Gamedata.Constants.GetFloatConstant("news_slideshow_interval", -1f);

            if (_cells.Count > 1 && interval > 0f)
            {
                if (_TabView != null && _TabView.CurrentTab >= 0)
                {
                    _TabView.ScrollToIndex(_TabView.CurrentTab, true);
                }

                _play = true;
                StartCoroutine(SlideshowRoutine(interval));
            }
        }

        /// <summary>
        /// Reuses a CanvasGroup or adds one, because the wrap-around step fades it.
        /// </summary>
        private IEnumerator SlideshowRoutine(float interval)
        {
            if (_canvasGroup == null)
            {
                _canvasGroup = gameObject.GetComponent<CanvasGroup>();
            }

            if (_canvasGroup == null)
            {
                _canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }

            float currentTime = 0;

            while (_play)
            {
                // Counts frame time up to the interval and resets to 0 while the user drags, so an
                // advance comes a full interval after the last drag ends.
                while (currentTime <= interval)
                {
                    if (_TabView.Dragging)
                    {
                        currentTime = 0;
                    }
                    else
                    {
                        currentTime += Time.deltaTime;
                    }

                    yield return null;
                }

                currentTime = 0;

                // Wraps after the last tab. With 3 tabs and CurrentTab 2, nextTab becomes 3, which
                // is not below TabCount, so it becomes 0.
                int nextTab = _TabView.CurrentTab + 1;
                if (nextTab >= _TabView.TabCount)
                {
                    nextTab = 0;
                }

                // The jump back to the first tab is hidden by a 0.1 s fade out. The scroll runs in
                // the fade's completion callback, then the group fades back in. Forward steps
                // scroll directly with the flag false.
                if (nextTab == 0)
                {
                    LeanTween.alphaCanvas(_canvasGroup, 0f, 0.1f).setOnComplete(() =>
                    {
                        _TabView.ScrollToIndex(nextTab, true);
                        LeanTween.alphaCanvas(_canvasGroup, 1f, 0.1f);
                    });
                }
                else
                {
                    _TabView.ScrollToIndex(nextTab, false);
                }
            }
        }

        /// <summary>
        /// Configs whose prefab fails to load are skipped, so _cells can hold fewer cells than
        /// there are ads, and the pip count follows _cells.
        /// </summary>
        private void CreateTabs(List<VisualAdsCellController.VisualAdConfig> adConfigs)
        {
            _cells.Clear();

            List<TabViewCell> cells = new List<TabViewCell>();

            for (int i = 0; i < adConfigs.Count; i++)
            {
                VisualAdsCellController cell = UIPrefabsManager.Load<VisualAdsCellController>("Hail/5.0_Messaging/VisualLayouts/MOTDVisual_" + adConfigs[i].PrefabPath);
                if (cell != null)
                {
                    cell.Init(adConfigs[i]);
                    cells.Add(cell);
                }
            }

            _cells = cells;
        }

        private void CreatePips(int amount)
        {
            _pips.Clear();

            UIUtility.ClearChildren(_PipsContainer);

            // One tab or none gets no pips. SelectPip then ignores every index.
            if (amount <= 1)
                return;

            for (int i = 0; i < amount; i++)
            {
                CheckboxWidgetController cell = UIPrefabsManager.Load<CheckboxWidgetController>("Hail/5.0_Messaging/VisualAdsPip");
                if (cell != null)
                {
                    cell.transform.SetParent(_PipsContainer, false);
                    cell.SetCheck(false);
                    _pips.Add(cell);
                }
            }
        }

        private void SelectPip(int index)
        {
            if (index < 0 || index >= _pips.Count)
                return;

            for (int i = 0; i < _pips.Count; i++)
            {
                if (i == index)
                {
                    _pips[i].SetCheck(true);
                }
                else
                {
                    _pips[i].SetCheck(false);
                }
            }
        }

        public void ToggleScroll(bool enabled)
        {
            if (_TabView != null)
            {
                // Scrolling is enabled only when asked and there is more than one tab.
                if (enabled && _TabView.TabCount > 1)
                {
                    _TabView.ToggleScrollView(true);
                }
                else
                {
                    _TabView.ToggleScrollView(false);
                }
            }
        }

        public List<TabViewCell> GetTabs()
        {
            return _cells;
        }

        public int GetDefaultTab()
        {
            return 0;
        }

        /// <summary>
        /// Selects the default tab, initializes the view's scroll occlusion component, starts with
        /// scrolling off, and forces the start position.
        /// </summary>
        public void OnTabsSetup()
        {
            _TabView.SelectTab(GetDefaultTab(), true);
            _TabView.GetComponent<UnityEngine.UI.Extensions.UI_ScrollRectOcclusion>().Init();
            ToggleScroll(false);
            _TabView.ForceStartPosition();
        }

        public void OnTabChange(int previousTab, int currentTab)
        {
            SelectPip(currentTab);
        }
    }
}
