/*
 * Sits on each hub tab prefab, records which hub screen the tab shows, and adds or removes a
 * locked overlay on the tab according to that screen's feature-unlock state.
 */
using UI;
using UnityEngine;
using BELNEZA.Keystone.UI;

namespace Hail.UI
{
    public class MainHubTabController : MonoBehaviour
    {
        internal MainHubController.HubScreens HubScreenType;

        TabViewCell _tabViewComponent;
        /// <summary>
        /// The TabViewCell is fetched on first access and then cached.
        /// </summary>
        public TabViewCell tabViewComponent
        {
            get
            {
                if (_tabViewComponent == null)
                {
                    _tabViewComponent = GetComponent<TabViewCell>();
                }
                return _tabViewComponent;
            }
        }

        MainHubTabLockedController _lockedView;


        /// <summary>
        /// Creates the overlay only when the screen is locked and no overlay exists yet, and
        /// destroys it once the screen unlocks, so repeated calls are harmless. HubScreenType must
        /// be set first, as GetTabs does.
        /// </summary>
        public void UpdateTabLock()
        {
            if (MainHubTabLockedController.IsScreenLocked(HubScreenType))
            {
                if (_lockedView == null)
                {
                    //Create the tab lock
                    MainHubTabLockedController lockedView = UIPrefabsManager.Load<MainHubTabLockedController>("Hail/2.0_MainHub/MainHubTabs/MainHubTab_locked");
                    lockedView.transform.SetParent(transform, false);
                    lockedView.transform.SetAsLastSibling();
                    lockedView.Init(HubScreenType);
                    _lockedView = lockedView;
                }
            }
            else if (_lockedView != null)
            {
                //Destroy the lock
                Destroy(_lockedView.gameObject);
                _lockedView = null;
            }
        }
    }
}
