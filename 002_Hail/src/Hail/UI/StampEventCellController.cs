/*
 * Adds a PurchaseProgression widget to a store cell when the cell's section has a stamp event, and
 * removes it when the section has none. Start caches the StampEventsManager, runs Refresh once and
 * subscribes it to ON_STAMP_EVENTS_UPDATED. Each Refresh starts InitStampInfo, which waits until
 * the sibling StoreDisplayController is initialized before reading its section.
 */
using System.Collections;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Service;
using BELNEZA.Client.Model;
using UnityEngine;
using BELNEZA.Keystone.Services;
using BELNEZA.Keystone.UI;
using BELNEZA.Events;

namespace Hail.UI
{
    [RequireComponent(typeof(StoreDisplayController))]
    public class StampEventCellController : MonoBehaviour
    {
        [SerializeField]
        private Transform PurchaseProgressionContainer;

        private StoreDisplayController _displayController;
        private StampEventsManager _stampEventsManager;
        
		void Start ()
        {
            _stampEventsManager = ServiceLocator.Get<StampEventsManager>();
            Refresh();
            GameEventsManager.Instance.RegisterListener("ON_STAMP_EVENTS_UPDATED", Refresh);
		}
        
		private void Refresh()
		{
			// Unity cannot start a coroutine on an inactive object, so updates that arrive while
			// the cell is hidden are skipped.
			if(isActiveAndEnabled)
			{
				StartCoroutine(InitStampInfo());
			}
		}
        
        private IEnumerator InitStampInfo()
        {
            _displayController = GetComponent<StoreDisplayController>();
            while(!_displayController.Initialized)
            {
                yield return null;
            }
            
            // Only soft currency, hard currency and chest sections can carry purchase progression;
            // any other section stops here.
            if( _displayController.Config.Section != StoreController.Section.SoftCurrency &&
                _displayController.Config.Section != StoreController.Section.HardCurrency &&
                _displayController.Config.Section != StoreController.Section.Chests)
            {
                yield break;
            }

            if(!_stampEventsManager.EventForSection(_displayController.Config.Section))
            {
                // Only the first child is removed, because this coroutine puts at most one widget
                // in the container.
                if(PurchaseProgressionContainer.childCount > 0)
                {
                    Destroy(PurchaseProgressionContainer.GetChild(0).gameObject);
                }
                
                yield break;
            }
            
			// Creating a widget only into an empty container keeps repeated updates from stacking
			// widgets; an existing widget refreshes itself through its own listener.
			if(PurchaseProgressionContainer.childCount == 0)
			{
				PurchaseProgression purchaseProgression = UIPrefabsManager.Load<PurchaseProgression>("Hail/4.0_Store/PurchaseProgression");
				UIUtility.ExpandToParent(PurchaseProgressionContainer, purchaseProgression.GetComponent<RectTransform>());
				purchaseProgression.Init(_displayController.Config.Section);
            }
        }
        
        void OnDestroy()
        {
            GameEventsManager.Instance.UnregisterListener("ON_STAMP_EVENTS_UPDATED", Refresh);
        }
    }
}
