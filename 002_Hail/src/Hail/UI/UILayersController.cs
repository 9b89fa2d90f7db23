/*
 * Parents UI objects under per-layer transforms and records each addition in _orderedConfigs in
 * insertion order. After every add or removal, RefreshDimmer uses that list to choose the window
 * shown on top. A critical window beats a popup, gets its layer's dimmer moved just before it and
 * has the background blurred; otherwise the last added window is marked top-most. Refreshes only
 * raise a flag, which LateUpdate turns into one ON_REFRESH_UIFX broadcast per frame.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using BELNEZA.Framework.Util;

namespace Hail.UI
{
	public class UILayersController : MonoBehaviour
	{
		/// <summary>
		/// Pairs an added object with its layer and, when it has one, its WindowController.
		/// </summary>
		public class Config
		{
			public GameObject LayerObject;
			public UILayer Layer;

			public WindowController winController;
		}

		public Transform BattleLayer;
		public Transform ScreenLayer;
		public Transform OverlayLayer;
		public Transform PopupLayer;
		public Image PopupDimmerImage;
		public Transform DialogueLayer;
		public Transform LoadingLayer;
		public Transform CriticalLayer;
		public Image CriticalDimmerImage;

		private GameObject[] layerGameObjects;
        private List<Config> _orderedConfigs = new List<Config>();

        bool sendEvent;
        
        void Start()
        {
            // Holds one entry per UILayer value below NUM_UILayer, indexed by the enum's integer
            // value, and is handed to the blur preparation together with a layer index.
            layerGameObjects = new GameObject[(int)UILayer.NUM_UILayer];

            for (int i = 0; i < (int)UILayer.NUM_UILayer; i++) 
            {
                layerGameObjects[i] = GetLayer((UILayer)i).gameObject;
            }
        }

		public void AddToLayer(GameObject addObject, UILayer layer)
		{
			Config config = new Config();

			config.LayerObject = addObject;
			config.Layer = layer;

			AddToLayer(config);
		}

		public void AddToLayer(Config config)
		{
			if(config == null || config.LayerObject == null)
			{
				return;
			}

            Transform newTransform = GetLayer(config.Layer);

            // false keeps the object's local layout values, so anchors and offsets come out as
            // authored rather than being adjusted to hold world position.
            config.LayerObject.transform.SetParent( newTransform, false );

			config.winController = config.LayerObject.GetComponent<WindowController>();

            _orderedConfigs.Add(config);

         	RefreshDimmer();
        }

		public void RemoveFromLayers(GameObject removeObject)
		{
            // remove from ordered list
            for (int i = _orderedConfigs.Count - 1; i >= 0; i--)
            {
                // Walks backwards so RemoveAt does not skip the next entry, and removes every
                // entry for the object if it was added more than once.
                if (_orderedConfigs[i].LayerObject == removeObject)
                {
                    _orderedConfigs.RemoveAt(i);
                }
            }

			// The object is destroyed even if it was never in the list; Unity defers the
			// destruction to the end of the frame, so it still counts as a child until then.
			GameObject.Destroy(removeObject);
			RefreshDimmer();
        }

		public T GetLayerComponent<T>(UILayer layer) where T : WindowController
		{
            Transform tLayer = GetLayer(layer);

            for (int i = 0; i < tLayer.childCount; i++)
            {
                // Returns the lowest-index child carrying T, not the newest one.
                T outValue = tLayer.GetChild(i).GetComponent<T>();
                if (outValue != null)
                {
                    return outValue;
                }
            }

            return null;
		}

		public void CloseAllOnLayer(UILayer layer)
		{
			Transform tLayer = GetLayer(layer);
			// Walks a copy taken first, because closing destroys children and reorders the rest
			// (RefreshDimmer) while the loop runs.
			Transform[] children = new Transform[tLayer.childCount];
			for(int i = 0; i < children.Length; i++) children[i] = tLayer.GetChild(i);
			for(int i = children.Length - 1; i >= 0; i--)
			{
				Transform childTransform = children[i];
				WindowController windowController = childTransform.GetComponent<WindowController>();
				if(windowController != null)
				{
					// Close may play an outro first, so the window can remain a child after this
					// returns; its removal then depends on the window's close callback.
					windowController.Close();
				}
				else if(IsValidObject(childTransform.gameObject))
				{
					RemoveFromLayers(childTransform.gameObject);
				}
			}
		}

        public int GetWindowCountForLayer(UILayer layer)
        {
            Transform tLayer = GetLayer(layer);
            int count = 0;
            for (int i = tLayer.childCount - 1; i >= 0; i--)
            {
                Transform childTransform = tLayer.GetChild(i);
                WindowController windowController = childTransform.GetComponent<WindowController>();
                // Only children with a WindowController count, so dimmers and plain objects are
                // left out.
                if (windowController != null)
                {
                    count++;
                }
            }

            return count;
        }

        void RefreshDimmer()
        {
            Config criticalConfig = null;
            Config popupConfig = null;

            // toggle off all windows at first
            for (int i = _orderedConfigs.Count - 1; i >= 0; i--)
            {
                if( _orderedConfigs[i].winController )
                {
                    _orderedConfigs[i].winController.TopMostWindow = false;
                }

                // find critical layer objs
                if (_orderedConfigs[i].Layer == UILayer.CRITICAL)
                {
                    criticalConfig = _orderedConfigs[i];
                }
                else if (_orderedConfigs[i].Layer == UILayer.POPUP)
                {
                    popupConfig = _orderedConfigs[i];
                }
            }

            bool setLast = false;

            // Critical takes priority: when any critical entry exists, popups get no dimmer
            // handling in this pass.
            if(criticalConfig != null)
            {
                if(UIPostEffectsController.Instance != null)
                {
                    UIPostEffectsController.Instance.PrepareToBlur(layerGameObjects, (int)UILayer.CRITICAL, CriticalDimmerImage);
                    UIPostEffectsController.Instance.BlurBackground();
                }
                
                // The dimmer is moved to the end of its siblings before the newest critical object
                // is, so when both share a parent the window draws over its dimmer.
                CriticalDimmerImage.transform.SetAsLastSibling();

                if (SetFirstLayerObjectAsLastSibling(UILayer.CRITICAL))
                {
                    setLast = true;
                }
            }
            else if(popupConfig != null)
            {
                // No critical entry remains on this path, so the critical dimmer is hidden and
                // only the popup dimmer is raised.
                CriticalDimmerImage.gameObject.SetActive(false);

                if (UIPostEffectsController.Instance != null)
                {
                    UIPostEffectsController.Instance.PrepareToBlur(layerGameObjects, (int)UILayer.POPUP, PopupDimmerImage, HailGame.Instance != null);
                    UIPostEffectsController.Instance.BlurBackground();
                }

                PopupDimmerImage.transform.SetAsLastSibling();

                if (SetFirstLayerObjectAsLastSibling(UILayer.POPUP))
                {
                    setLast = true;
                }
        	}
            else
            {
                if(UIPostEffectsController.Instance != null)
                {
                    // With no critical or popup entry left, the background blur is removed.
                    UIPostEffectsController.Instance.UnBlurBackground();
                }
            }

            // top most window
            if (_orderedConfigs.Count > 0 && !setLast && _orderedConfigs[_orderedConfigs.Count - 1].winController)
            {
                _orderedConfigs[_orderedConfigs.Count - 1].winController.TopMostWindow = true;
            }

            // flags this to send an event to trigger an effect update on the next late update call.
            // This is a way to batch updates from many calls to RefreshDimmer this frame into 1 refresh (in LateUpdate)
            sendEvent = true;
        }

        public void LateUpdate()
        {
            if( sendEvent )
            {
                // The flag is cleared before broadcasting, so a refresh raised by a listener sets
                // it again and is sent on the next frame.
                sendEvent = false;
                BELNEZA.Events.GameEventsManager.Instance.BroadcastMessage("ON_REFRESH_UIFX");
            }
        }

        // Sets the first game object found that is on the specified layer as the last sibling (top z-order)
        private bool SetFirstLayerObjectAsLastSibling(UILayer layer)
        {
            // Scanning from the end means the object chosen is the most recently added one on that
            // layer.
            for (int i = _orderedConfigs.Count - 1; i >= 0; i--)
            {
                if (_orderedConfigs[i].Layer == layer)
                {
                    if (_orderedConfigs[i].winController)
                    {
                        _orderedConfigs[i].winController.TopMostWindow = true;
                    }

                    _orderedConfigs[i].LayerObject.transform.SetAsLastSibling();
                    return true;
                }
            }

            return false;
        }

        private bool IsValidObject(GameObject removeObject)
        {
            return removeObject != PopupDimmerImage.gameObject && removeObject != CriticalDimmerImage.gameObject;
        }

        private Transform GetLayer(UILayer layer) 
        {
            switch(layer)
            {
            case UILayer.BATTLE:
                return BattleLayer;
            case UILayer.SCREEN:
                return ScreenLayer;
            case UILayer.OVERLAY:
                return OverlayLayer;
            case UILayer.POPUP:
                return PopupLayer;
            case UILayer.DIALOGUE:
                return DialogueLayer;
            case UILayer.LOADING:
                return LoadingLayer;
            case UILayer.CRITICAL:
                return CriticalLayer;
            }

            return null;   
        }
	}
}
