/*
 * Attaches the effect named by ECString to a UI object. UIFXManager plays it either directly under
 * ECParent or into a render texture shown by a RawImage. PlayEC registers with the manager, then a
 * coroutine polls IsECFinished each frame and runs OnECFinished, which drops occlusion and fires,
 * then clears, the registered completion callbacks. While an effect plays, the listed
 * OccludingObjects get an override-sorting Canvas and GraphicRaycaster at orders just above
 * FXSortOrder, applied in LateUpdate through a flag. On the ON_REFRESH_UIFX event, looping
 * non-render-texture effects stop while their window is not top-most or the window manager is
 * fading, and replay once it is top again.
 */
namespace Hail.UI
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using UnityEngine;
	using UnityEngine.UI;

	using BELNEZA;
	using BELNEZA.Events;
	
	using Object = UnityEngine.Object;
	
	[ExecuteInEditMode]
	public class UIFXController : MonoBehaviour 
	{
		public bool PlayOnEnable = false;
		
		[HideInInspector]
		public string ECString = null;
		
		[HideInInspector]
		public Vector2 TextureResolution = new Vector2(256f, 256f);
		
		[HideInInspector]
		public Color TextureColor = Color.white;
		
		[HideInInspector]
		public bool IsRenderTexture = false;
		
		[HideInInspector]
		public int FXSortOrder = 4;
		
		[HideInInspector]
		public GameObject ECParent = null;
		
		[HideInInspector]
		public GameObject[] OccludingObjects = null;

		private bool _refreshOccludingObjects = false;
		private bool _occludingObjectsToggled = false;
		/// <summary>
		/// Reset to FXSortOrder by SetOccludingState and bumped once per non-null occluding object,
		/// so with FXSortOrder 4 and three objects their canvases get orders 5, 6 and 7.
		/// </summary>
		private int _currentFXOrder = 0;
		
		private WindowController _window;
		/// <summary>
		/// Marks an effect stopped by Refresh, so only those are replayed when the window is back
		/// on top.
		/// </summary>
		private bool _stopped = false;
		private List<Action> _completeActions = new List<Action>();
		
		public RawImage RawImage { get; set; }

		private void Awake()
		{
			if (ECParent == null)
			{
				ECParent = this.gameObject;
			}
		}

		private void Start()
		{
			// Until Start finds the parent window, Refresh does nothing.
			this._window = this.GetComponentInParent<WindowController>();
		}
		
		private void OnEnable()
		{
			if (Application.isPlaying)
			{
				GameEventsManager.Instance.RegisterListener("ON_REFRESH_UIFX", this.Refresh);
				
				if (this.PlayOnEnable)
				{
					this.PlayEC();
				}
			}
		}

		private void OnDisable()
		{
			if (Application.isPlaying)
			{
				GameEventsManager.Instance.UnregisterListener("ON_REFRESH_UIFX", this.Refresh);
				
				// Applied here directly because LateUpdate does not run on a disabled component.
				this.SetOccludingState(false);
				this.RefreshOccludingObjects();
				this.StopEC();
			}
		}
		
		private void Refresh()
		{
			if (this.IsRenderTexture)
			{
				return;
			}
			
			if (Application.isPlaying && this._window)
			{
				if (!this._window.TopMostWindow || WindowsManager.Instance.IsFading())
				{
					// Only looping, unfinished effects stop here; StopEC also fires and clears the
					// completion callbacks.
					if (UIFXManager.Instance.IsECLooping(this) && !UIFXManager.Instance.IsECFinished(this))
					{
						this.StopEC();
						this._stopped = true;
					}
				}
				else if (this._stopped)
				{
					this.PlayEC();
					this._stopped = false;
				}
			}
		}
		
		private void LateUpdate()
		{
			if (this._refreshOccludingObjects)
			{
				this._refreshOccludingObjects = false;
				this.RefreshOccludingObjects();
			}
		}

		public void PlayEC()
		{
			if (string.IsNullOrEmpty(this.ECString))
			{
				return;
			}

			this.SetOccludingState(true);
			
			UIFXManager.Instance.PlayEC(this);
			this.StartCoroutine(this.PlayECRoutine());
		}
		
		public void StopEC()
		{
			// Reading Instance loads the manager prefab when none exists, so this only skips the
			// stop if that load fails.
			if (UIFXManager.Instance != null)
			{
				UIFXManager.Instance.StopEC(this);
			}
			
			this.OnECFinished();
		}

		public void RegisterCallback(Action callback)
		{
			// Null and duplicate callbacks are ignored; each registered one fires once at the next
			// finish or stop, then the list is cleared.
			if (callback == null)
                    return;
                if (this._completeActions.Contains(callback))
                    return;
                this._completeActions.Add(callback);
		}
		
		public void UnregisterCallback(Action callback)
		{
			if (callback == null)
                    return;
                
            if (!this._completeActions.Contains(callback))
                return;
                    
            this._completeActions.Remove(callback);
		}

		public void SetOccludingState(bool on)
		{
			// Only records the request; the components change in the next LateUpdate, or at once
			// in OnDisable.
			if (this.IsRenderTexture || OccludingObjects == null || OccludingObjects.Length <= 0)
			{
				return;
			}
			
			/* NOTE: I'm using a separate _currentFXOrder to properly toggle layers on
			 * certain objects or FX. It's possible that more than 1 FX exist in one
			 * window and because the layers are only handled on a per-object basis
			 * in Unity without a form of sorting among them, we need to keep track
			 * of the ones that need to render first to retain proper layering
			 * from FX that came before it.
			 * 
			 * (Many FX don't have a sort order that is meaningful when
			 * you have multiple of them)
			 */
			this._currentFXOrder = FXSortOrder;
							
			this._refreshOccludingObjects = true;
			this._occludingObjectsToggled = on;
		}

		private IEnumerator PlayECRoutine()
		{
			// Polls once per frame; a missing manager entry counts as finished, so the loop also
			// ends once the effect was stopped elsewhere.
			while (!UIFXManager.Instance.IsECFinished(this))
			{
				yield return null;
			}
			
			UIFXManager.Instance.StopEC(this);
			this.OnECFinished();
		}

		private void OnECFinished()
		{
			this.SetOccludingState(false);
			for(int i=0; i<this._completeActions.Count; ++i)
            {
                if(this._completeActions[i] != null)
                    this._completeActions[i]();
            }
			
			this._completeActions.Clear();
		}

		private void RefreshOccludingObjects()
		{
			if (this.IsRenderTexture || OccludingObjects == null || OccludingObjects.Length <= 0)
			{
				return;
			}

			for (int i = 0; i < OccludingObjects.Length; i++)
			{
				if (OccludingObjects[i] == null)
				{
					continue;
				}

				Canvas canvasComponent = OccludingObjects[i].GetComponent<Canvas>();
				GraphicRaycaster graphicRaycaster = OccludingObjects[i].GetComponent<GraphicRaycaster>();

				// Toggling occludingObjects on
				if (this._occludingObjectsToggled)
				{
					if (canvasComponent == null)
					{
						canvasComponent = OccludingObjects[i].AddComponent<Canvas>();
					}

					canvasComponent.overrideSorting = true;
					this._currentFXOrder++;
					canvasComponent.sortingOrder = this._currentFXOrder;
					
					// A nested override-sorting Canvas needs its own GraphicRaycaster for its
					// children to keep receiving clicks.
					if (graphicRaycaster == null)
					{
						graphicRaycaster = OccludingObjects[i].AddComponent<GraphicRaycaster>();
					}
				}
				else
				{
					// The raycaster goes first because it requires a Canvas; Destroy cannot be
					// used in edit mode, hence DestroyImmediate there. Both components are removed
					// even if they existed before the effect played.
					if (graphicRaycaster != null)
					{
						if (Application.isPlaying)
							GameObject.Destroy(graphicRaycaster);
						else
							GameObject.DestroyImmediate(graphicRaycaster);
					}
					
					if (canvasComponent != null)
					{
						if (Application.isPlaying)
							GameObject.Destroy(canvasComponent);
						else
							GameObject.DestroyImmediate(canvasComponent);
					}
				}
			}
		}

		/* Note: This function directly access the asset bundle in order to
		 * minimize the time we check if the prefab exist.
		 */
		public static bool ECExists(string name)
		{
			// With bundles, looks for the lower-cased asset path in the loaded fx_bundle and
			// returns false if that bundle is absent; otherwise checks the file under the bundle
			// path with the name's case unchanged.
			if (AssetManager.useBundles)
			{
				AssetBundle bundle = null;
				AssetManager.Instance.GetBundle("fx_bundle", out bundle);
				string formattedName = "assets/bundles/fx_bundle/ec/" + name.ToLower() + ".prefab";
				
				if (bundle != null && bundle.Contains(formattedName))
				{
					return true;
				}
				
				return false;
			}
		
			return File.Exists(AssetManager.Instance.GetBundlePath() + "fx_bundle/ec/" + name + ".prefab");
		}
	}
}
