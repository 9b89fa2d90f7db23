/*
 * Static front door to the UI. Instance finds the MainUI object in the scene or loads it from its
 * prefab, keeps it across scene loads and initialises it; most static helpers return null,
 * nothing, the input or 0 when no instance can be had. Opening loads a window prefab, parents it
 * through UILayersController, calls Init with OnWindowClosed and records it, so closing the window
 * removes and destroys it. It also forwards loading and fade requests, converts points between
 * world camera, UI camera and canvas space using a view size refreshed each LateUpdate, and
 * broadcasts Escape as a back-button event.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using BELNEZA.Keystone.Services;

namespace Hail.UI
{
	public partial class WindowsManager : MonoBehaviour
	{
		/// <summary>
		/// Stays null until Instance succeeds, so a failed lookup is retried on the next access.
		/// </summary>
		static WindowsManager _instance;
		RectTransform uiCanvasTranform;
        Vector2 _viewSize = Vector2.zero;


        [SerializeField] private Camera UICamera; 
        [SerializeField] private Canvas UICanvas; 
		[SerializeField] private UILayersController LayersController; 
		[SerializeField] private LoadingLayerController LoadingLayerController; 
		[SerializeField] private FaderController FaderController; 

		/// <summary>
		/// Maps each window opened through Open to its layer entry; windows added through
		/// AddToCanvas are not in it and are not removed by OnWindowClosed.
		/// </summary>
		Dictionary<WindowController, UILayersController.Config> _controllersDict = new Dictionary<WindowController, UILayersController.Config>();
        
		public static WindowsManager Instance
		{
			get
			{
                if( _instance == null )
                {
                    GameObject mainUIGameObject = GameObject.Find("MainUI");
                    if( mainUIGameObject == null )
                    {
                        // A relative path, so UIPrefabsManager looks the prefab up under ui_bundle
                        // and instantiates it.
                        mainUIGameObject = UIPrefabsManager.Load("Hail/MainUI", false, true);
                        if(mainUIGameObject != null)
                        {
                            mainUIGameObject.name = "MainUI";
                        }
                    }

                    if (mainUIGameObject != null)
                    {
                        // set as don't destroy since can be associated with closing services and zones
                        DontDestroyOnLoad(mainUIGameObject);
                        _instance = mainUIGameObject.GetComponent<WindowsManager>();
                        // The canvas size is read once here; LateUpdate keeps it current
                        // afterwards.
                        RectTransform r = _instance.UICanvas.GetComponent<RectTransform>();
                        if (r != null)
                        {
                            _instance._viewSize = r.sizeDelta;
                        }
                        _instance.Init();
                    }

					// These two run on every access while _instance is still null, including when
					// MainUI could not be found or loaded.
					MultiTouchEnabled = false;

					UpdateDragThreshold();
				}

				return _instance;
			}
		}

		public void Init()
		{
            uiCanvasTranform = _instance.UICanvas.GetComponent<RectTransform>();
            UpdateViewSize();
		}

		// Open window (get window prefab)
		public static GameObject Open(string prefab, UILayer layer = UILayer.POPUP, bool resourceLoad = false)
		{
			if(Instance == null)
			{
				return null;
			}

			return Instance.OpenInternal(prefab, layer, resourceLoad);
		}

		// Open window (get WindowController type)
		public static T Open<T>(string prefab, UILayer layer = UILayer.POPUP, bool resourceLoad = false) where T : WindowController
		{
			// A window whose root lacks T still stays open on its layer; only the return value is
			// null.
			GameObject windowObj = Open(prefab, layer, resourceLoad);
			if(windowObj == null)
			{
				return null;
			}

			T windowController = windowObj.GetComponent<T>();
			if(windowController == null)
			{
				return null;
			}

			return windowController;
		}

		// adds a window at a layer
		public static void AddToCanvas(GameObject addObject, UILayer layer = UILayer.SCREEN)
		{
			if(Instance == null)
			{
				return;
			}

			// Goes straight to the layer controller without Init or registration, so the object
			// gets no close callback from this class.
			Instance.LayersController.AddToLayer(addObject, layer);
		}

		// remove a window from many windows at a layer
		public static void RemoveFromCanvas(GameObject removeObject)
		{
			if(Instance == null)
			{
				return;
			}

			Instance.LayersController.RemoveFromLayers(removeObject);
		}

		public static T GetLayerComponent<T>(UILayer layer) where T : WindowController
		{
			if(Instance == null)
			{
				return null;
			}

			return Instance.LayersController.GetLayerComponent<T>(layer);
		}

		public static void ShowLoading(LoadingViewType type = LoadingViewType.GENERIC, bool blockInput = true, bool alwaysShow = false)
		{
			if(Instance == null)
			{
				return;
			}
			
			Instance.LoadingLayerController.ShowLoading(type, blockInput, alwaysShow);
		}

		public static void HideLoading(LoadingViewType type = LoadingViewType.GENERIC)
		{
			if(Instance == null)
			{
				return;
			}

			Instance.LoadingLayerController.HideLoading(type);
		}

		public static void FadeOut(System.Action onFadeOut = null)
		{
			if (Instance == null)
			{
				return;
			}

			Instance.FaderController.FadeOut(onFadeOut);
		}

		public static void FadeIn(System.Action onFadeIn = null)
		{
			if (Instance == null)
			{
				return;
			}

			Instance.FaderController.FadeIn(onFadeIn);
		}

		public static void CloseAllOnLayer(UILayer layer)
		{
			if(Instance == null)
			{
				return;
			}

			Instance.LayersController.CloseAllOnLayer(layer);
        }

        /// <summary>
        /// for things that are supercam based like positions in world and attempting to be put somewhere on our UI canvas
        /// </summary>
        public static Vector3 SuperCamToUICam(Vector3 position)
        {
            if (Instance == null || SuperCamManager.Instance == null || SuperCamManager.Instance.MainCamera == null)
            {
                return position;
            }

            // The world position becomes screen pixels through the main world camera, then z is
            // set to the canvas plane distance so the UI camera unprojects it onto the canvas
            // plane.
            var output = SuperCamManager.Instance.MainCamera.Cam.WorldToScreenPoint(position);
            output.z = Instance.UICanvas.planeDistance;
            return Instance.UICamera.ScreenToWorldPoint(output);
        }

        /// <summary>
        /// for things that are supercam based like positions in world and attempting to be put somewhere on our UI canvas
        /// </summary>
        public static Vector2 SuperCamToUIRect(Vector3 position)
        {
            if (Instance == null || SuperCamManager.Instance == null || SuperCamManager.Instance.MainCamera == null)
            {
                // Falls back to the input's x and y, dropping z.
                return position;
            }

            var output = SuperCamManager.Instance.MainCamera.Cam.WorldToScreenPoint(position);
            return ScreenPointToUIRect(output);
        }

        public static Vector3 UIScreenToWorldPoint(Vector3 position)
        {
            if (Instance == null || Instance.UICamera == null)
            {
                return position;
            }

            var output = position;

            // A z of 0 is taken as unset and replaced by the canvas plane distance, so the result
            // lies on the canvas plane.
            if (position.z == 0)
            {               
                output = new Vector3(position.x, position.y, Instance.UICanvas.planeDistance);
            }

            return Instance.UICamera.ScreenToWorldPoint(output);
        }

        public static Vector3 WorldToUIScreen(Vector3 position)
        {
            if (Instance == null || Instance.UICamera == null)
            {
                return position;
            }

            Vector3 output = position;

            return Instance.UICamera.WorldToScreenPoint(output);
        }

        public static Vector2 ScreenPointToUIRect(Vector3 position)
        {
            if (Instance == null || Instance.UICamera == null)
            {
                return position;
            }

            // Viewport coordinates run from 0 to 1 starting at the bottom-left; scaling by
            // ViewSize and subtracting half moves the origin to the centre. Example: ViewSize
            // 1920x1080 and viewport (0.75, 0.5) give (480, 0).
            var output = (Vector2)Instance.UICamera.ScreenToViewportPoint(position);
            
            output.x = (output.x * Instance.ViewSize.x) - Instance.ViewSize.x * 0.5f;
            output.y = (output.y * Instance.ViewSize.y) - Instance.ViewSize.y * 0.5f;

            return output;
		}

		public static int GetWindowCountForLayer(UILayer layer)
		{
			if( Instance != null && Instance.LayersController != null )
			{
				return Instance.LayersController.GetWindowCountForLayer(layer);
			}

			// Also 0 when the layers controller is not assigned.
			return 0;
		}

        public static bool MultiTouchEnabled
        {
            get
            {
                return Input.multiTouchEnabled;
            }
            set
            {
                Input.multiTouchEnabled = value;
            }
        }

		static void UpdateDragThreshold()
		{
			var current = UnityEngine.EventSystems.EventSystem.current;
			if(current == null)
			{
				return;
			}

			var dragValue = current.pixelDragThreshold;
			// Scales the threshold by screen density against a 160 dpi baseline and never lowers
			// it. Example: a threshold of 10 at 320 dpi becomes 20; at 100 dpi the product 6 loses
			// to 10, and a dpi of 0 keeps 10.
			var result = Mathf.Max(dragValue, (int)(dragValue * Screen.dpi / 160f));
			current.pixelDragThreshold = result;
		}

        public Vector2 ViewSize
        {
            get { return _viewSize; }
            set { _viewSize = value; }
        }

        public bool IsFading()
        {
            // Any state other than IDLE counts as fading; a missing FaderController counts as not
            // fading.
            if(FaderController && FaderController.CurrentState != FaderController.FaderState.IDLE)
            {
                return true;
            }

            return false;
        }

        void Update()
        {
            if(Input.GetKeyUp(KeyCode.Escape))
            {
                // Back presses are dropped while the fader is not IDLE or the loading controller
                // reports Showing.
                if(FaderController.CurrentState != FaderController.FaderState.IDLE || LoadingLayerController.Showing)
                {
                    return;
                }

                BELNEZA.Events.GameEventsManager.Instance.BroadcastMessage("BACK_BUTTON_PRESSED");
            }
        }

        void UpdateViewSize()
        {
            if(uiCanvasTranform == null)
            {
                return;
            }

            // Refreshed every LateUpdate so conversions follow changes in canvas size.
            ViewSize = uiCanvasTranform.sizeDelta;
        }

        void LateUpdate()
        {
            UpdateViewSize();
        }

		GameObject OpenInternal(string prefab, UILayer layer, bool resourceLoad = false)
		{
			GameObject windowObject = UIPrefabsManager.Load(prefab, false, true, resourceLoad);
			if(windowObject == null)
			{
				return null;
			}
            // Named after the prefab path, so the hierarchy shows which prefab each window came
            // from.
            windowObject.name = prefab;
            WindowController windowController = windowObject.GetComponent<WindowController>();
			if(windowController == null)
			{
				// A prefab without a WindowController is destroyed at once and never parented.
				Destroy(windowObject);
				return null;
			}

			// Parenting comes before Init, so RefreshDimmer already sees the new window; both run
			// before the window's Start, which uses Init's results.
			LayersController.AddToLayer(windowObject, layer);

            windowController.Init(OnWindowClosed, layer);
            
			// Each open makes a new instance, so this check normally finds nothing; an existing
			// key keeps its first entry.
			if(_controllersDict.ContainsKey(windowController) )
			{
				return windowObject;
			}

			UILayersController.Config info = new UILayersController.Config();
			info.LayerObject = windowObject;
			info.Layer = layer;
			_controllersDict.Add(windowController, info);

			return windowObject;
		}

		void OnWindowClosed(WindowController windowController)
		{
			if(_controllersDict.ContainsKey(windowController) )
			{
				UILayersController.Config info = _controllersDict[windowController];
				// RemoveFromLayers drops the list entry, destroys the object and refreshes the
				// dimmer before the dictionary entry goes.
				LayersController.RemoveFromLayers(info.LayerObject);
				_controllersDict.Remove(windowController);
			}
		}
	}
}
