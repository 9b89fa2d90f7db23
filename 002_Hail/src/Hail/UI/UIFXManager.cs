/*
 * Singleton that plays effects for UIFXControllers and tracks them in two dictionaries: one per
 * controller, and one per render-texture effect keyed by name and resolution. A plain effect is
 * loaded under the controller's ECParent with an FXConfig of its own. A render-texture effect is
 * loaded once into a UIFXGroup placed at a free Y offset under FXGroupContainer, and controllers
 * asking for the same effect and resolution share its FXConfig and texture. StopEC tears a shared
 * group down only when no other controller still maps to it. A missing entry or FX reads as
 * finished and not looping.
 */
namespace Hail.UI
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;

	using Hail.UI;
	
	using BELNEZA;
	
	using Object = UnityEngine.Object;

	[ExecuteInEditMode]
	public class UIFXManager : MonoBehaviour
	{
		private const int RENDER_CAMERA_OFFSET = 100;
		
		private static UIFXManager _instance;
		
		[SerializeField]
		private Transform FXGroupContainer;
		
		private Dictionary<UIFXController, FXConfig> _fxControllerDict = new Dictionary<UIFXController, FXConfig>();
		private Dictionary<string, FXConfig> _renderFxDict = new Dictionary<string, FXConfig>();

		public static UIFXManager Instance
		{
			get
			{
				if (_instance == null)
                {
					// A leftover object with the manager's name is destroyed so only the freshly
					// loaded prefab remains; DontSaveInEditor keeps the edit-mode copy out of
					// saved scenes, and DontDestroyOnLoad is applied only in play mode.
					GameObject go = GameObject.Find("UIFXManager");
		            if (go != null)
		            {
		                GameObject.Destroy(go);
		            }
	
	                go = UIPrefabsManager.Load("Hail/FX/UIFXManager", false, true, false, false);
		            if (go != null)
					{
						go.name = "UIFXManager";
						go.hideFlags = HideFlags.DontSaveInEditor;
		                _instance = go.GetComponent<UIFXManager>();
		
						if (Application.isPlaying)
						{
							DontDestroyOnLoad(go);
						}
					}
				}
				
				return _instance;
			}
		}

		public void PlayEC(UIFXController controller)
		{
			if (controller == null ||
			    string.IsNullOrEmpty(controller.ECString) ||
			    this._fxControllerDict == null ||
			    this._renderFxDict == null)
			{
				return;
			}
				
			// Restarting drops the old entry first, so the Add calls below never hit a duplicate
			// key.
			if (this._fxControllerDict.ContainsKey(controller))
			{
				this.StopEC(controller);
			}
					    
			if (controller.IsRenderTexture)
			{
				this.SetUpRenderTexture(controller);
					    
				// Don't render the same FX twice
				string id = controller.ECString + controller.TextureResolution;
				FXConfig fxConfig;
				
				if (this._renderFxDict.ContainsKey(id))
				{
					fxConfig = this._renderFxDict[id];
					fxConfig.SetRawImageTexture(controller);
					
					this._fxControllerDict.Add(controller, fxConfig);
				}
				else
				{
					int yPosition = this.GetAvailableYPosition();
					
					UIFXGroup fxGroup = UIPrefabsManager.Load<UIFXGroup>("Hail/FX/UIFXGroup", false, false, false);
					fxGroup.transform.SetParent(this.FXGroupContainer, false);
					fxGroup.transform.localPosition = new Vector3(0f, (float)yPosition, 0f);
					
					GameObject ecParent = fxGroup.GetFXContainer();
					// On these early returns nothing is recorded for the controller, so
					// IsECFinished reports it finished.
					if (FXManager.Instance == null)
					{
						return;
					}
					
					FX fx = FXManager.Instance.LoadFX(controller.ECString, ecParent, AssetManager.AssetStorage.TEMPORARY, true, null);

					if (fx == null)
					{
						return;
					}
					
					fx.Play();

					fxConfig = new FXConfig();
					fxConfig.FX = fx;
					fxConfig.FXGroup = fxGroup;
					fxConfig.YPosition = yPosition;
					// Called only after FXGroup is set, because FXConfig.SetRawImageTexture does
					// nothing while it is null.
					fxConfig.SetRawImageTexture(controller);

					this._renderFxDict.Add(id, fxConfig);
					this._fxControllerDict.Add(controller, fxConfig);
				}
				
			}
			else // Not a render texture
			{
				if (controller.ECParent == null)
				{
					return;
				}

				FXConfig fxConfig = new FXConfig();
				fxConfig.FX = FXManager.Instance.LoadFX(controller.ECString, controller.ECParent, AssetManager.AssetStorage.TEMPORARY, false, null);
					    
				if (fxConfig.FX != null)
				{
					fxConfig.FX.Play();
				}

				// Recorded even if loading failed; such entries count as finished and are dropped
				// by StopEC.
				this._fxControllerDict.Add(controller, fxConfig);				
			}
		}

		public void StopEC(UIFXController controller)
		{
			if (!this._fxControllerDict.ContainsKey(controller))
			{
				return;
			}

			if (this._fxControllerDict[controller].FX == null)
			{
				this._fxControllerDict.Remove(controller);
				return;
			}
					
			if (controller.IsRenderTexture)
			{
				FXConfig fxConfig = this._fxControllerDict[controller];

				bool controllerStillExist = false;
				
				/* This will isolate the rawImage for this specific UIFX while keeping
				 * everything playing for everything else.
				 */
				foreach (UIFXController remainingController in this._fxControllerDict.Keys)
				{
					if (remainingController == controller)
					{
						continue;
					}
				
					if (this._fxControllerDict[remainingController] == fxConfig)
					{
						controllerStillExist = true;
						break;
					}
				}
				
				if (controllerStillExist)
				{
					// Other controllers still use the group, so only this controller's RawImage is
					// removed and the effect keeps playing.
					if (controller.RawImage != null)
					{
		                controller.RawImage.texture = null;
						Destroy(controller.RawImage.gameObject);
						controller.RawImage = null;
					}
				}
				else
				{
		            // Last user: the effect is stopped, the group is destroyed
		            // (UIFXGroup.OnDestroy releases its texture) and its render entry is removed,
		            // which frees its Y slot for the next group.
		            this._fxControllerDict[controller].FX.loop = false;
		            this._fxControllerDict[controller].FX.Stop();
						Destroy(_fxControllerDict[controller].FXGroup.gameObject);
						this._fxControllerDict[controller].FXGroup = null;
		            string renderKey = null;
		            foreach (KeyValuePair<string, FXConfig> pair in this._renderFxDict)
		            {
		                if (pair.Value == fxConfig)
		                {
		                    renderKey = pair.Key;
		                    break;
		                }
		            }
		            if (renderKey != null)
		            {
		                this._renderFxDict.Remove(renderKey);
		            }
				}
			}
			else
			{
				this._fxControllerDict[controller].FX.loop = false;
				this._fxControllerDict[controller].FX.Stop();
			}

			this._fxControllerDict.Remove(controller);
		}
		
		public bool IsECLooping(UIFXController controller)
		{
			if (!this._fxControllerDict.ContainsKey(controller) || this._fxControllerDict[controller].FX == null)
			{
				return false;
			}

			return this._fxControllerDict[controller].FX.loop;
		}

		public bool IsECFinished(UIFXController controller)
		{
			if (!this._fxControllerDict.ContainsKey(controller) || this._fxControllerDict[controller].FX == null)
			{
				return true;
			}

			// Finished needs both HasFinished and a state other than PLAYING.
			return this._fxControllerDict[controller].FX.HasFinished() && this._fxControllerDict[controller].FX.currentState != FXBase.FXState.PLAYING;
		}

		private void SetUpRenderTexture(UIFXController controller)
		{
			if (!controller.IsRenderTexture)
			{
				return;
			}

			// Already set up
			if (controller.RawImage != null)
			{
				return;
			}
			
			// Built once per controller; it is parented with worldPositionStays false so it keeps
			// the prefab's local layout, and is tinted with TextureColor.
			controller.RawImage = UIPrefabsManager.Load<RawImage>("Hail/FX/UIFXRawImage", false, false, false);

			if (controller.RawImage == null)
			{
				return;
			}
			
			controller.RawImage.transform.SetParent(controller.transform, false);

			controller.RawImage.color = controller.TextureColor;
		}
		
		/// <summary>
		/// Finds the lowest free multiple of RENDER_CAMERA_OFFSET by comparing the sorted used
		/// positions with 100, 200 and so on, where the first mismatch is a gap. Groups at 100 and
		/// 300 give [100, 300] against [100, 200], so 200; groups at 100 and 200 have no gap, so
		/// 300; with no groups the result is 100.
		/// </summary>
		private int GetAvailableYPosition()
		{
			List<int> usedPositions = new List<int>();
			List<int> ranking = new List<int>();

			int counter = 1;
			
			foreach (FXConfig o in this._renderFxDict.Values)
			{
				usedPositions.Add(o.YPosition);
				ranking.Add(counter * RENDER_CAMERA_OFFSET);
				
				counter++;
			}
			
			if (ranking.Count <= 0)
			{
				return RENDER_CAMERA_OFFSET;
			}
			else
			{
				usedPositions.Sort();
			
				for (int i = 0; i < usedPositions.Count; i++)
				{
					if (usedPositions[i] != ranking[i])
					{
						return ranking[i];
					}
				}
			}
			
			return ranking[ranking.Count - 1] + RENDER_CAMERA_OFFSET;
		}
		
		/// <summary>
		/// One entry per plain effect, or one shared by reference among all controllers of a
		/// render-texture effect; FXGroup and YPosition are set only for the latter.
		/// </summary>
		private class FXConfig
		{
			public FX FX;
			public UIFXGroup FXGroup;
			public int YPosition;

			public void SetRawImageTexture(UIFXController controller)
			{
				if (this.FXGroup == null)
				{
					return;
				}

				this.FXGroup.SetRawImageTexture(controller);
			}
		}
	}
}
