/*
 * Keeps at most one loading view per LoadingViewType, opening each through WindowsManager on the
 * LOADING layer from a prefab path chosen by type. Awake seeds the dictionary with every type
 * mapped to null, so ShowLoading's indexer reads need Awake to have run first. Showing a new type
 * deactivates other open views unless they were opened with alwaysShow. Hiding a type closes its
 * view and reactivates one other open view. The Showing flag is a plain record of the last call,
 * not a count of open views.
 */
namespace Hail.UI
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	
	using Object = UnityEngine.Object;

	public class LoadingLayerController : MonoBehaviour
	{
		/// <summary>
		/// A null value means no view of that type is open.
		/// </summary>
		private Dictionary<LoadingViewType, LoadingViewController> _loadingDict = new Dictionary<LoadingViewType, LoadingViewController>();
	
		public bool Showing { get; private set; }
		
		private void Awake()
		{
	        // Every enum value is seeded so later indexer reads never miss a key; the ContainsKey
	        // guard skips duplicate values that aliased enum names would pass to Add.
	        foreach (LoadingViewType type in Enum.GetValues(typeof(LoadingViewType)))
	        {
	            if (!_loadingDict.ContainsKey(type))
	            {
					_loadingDict.Add(type, null);
	            }
	        }
	    }
	    
	    public void ShowLoading(LoadingViewType type, bool blockInput, bool alwaysShow)
	    {
	      	// For an already open view only input blocking changes; alwaysShow is not reapplied.
	      	if (_loadingDict[type] == null)
	        {
	            OpenLoadingWindow(type, alwaysShow);

	            // Something went wrong when trying to open the loading window and presumably the _loadingDict[type] will be null
	            if (_loadingDict[type] != null)
	            {
                    _loadingDict[type].ToggleInputBlock(blockInput);
	            }

	            // If a new loading is active, the previous one should be disabled except if alwaysShow
	            foreach (LoadingViewType loadType in _loadingDict.Keys)
	            {
	                if (loadType == type || 
	                    _loadingDict[loadType] == null || 
	                    _loadingDict[loadType].AlwaysShow)
	                {
	                    continue;
	                }

	                _loadingDict[loadType].gameObject.SetActive(false);
	            }
	        }
	        else // No need to open the window
	        {
	            _loadingDict[type].ToggleInputBlock(blockInput);
	        }
	        
	        this.Showing = true;
	    }
	    
	    public void HideLoading(LoadingViewType type)
	    {
	        // Hiding a type that is not open skips straight to clearing Showing.
	        if (_loadingDict.ContainsKey(type) && _loadingDict[type] != null)
	        {
	            _loadingDict[type].Close();
	            _loadingDict[type] = null;

	            // enable the next loading window on the stack
	            foreach (LoadingViewType loadType in _loadingDict.Keys)
	            {
	                if (loadType == type ||
	                    _loadingDict[loadType] == null)
	                {
	                    continue;
	                }

	                _loadingDict[loadType].gameObject.SetActive(true);
	                break;
	            }
	        }
	        
	        // Cleared even when other views are still open, so Showing reflects only the last show
	        // or hide.
	        this.Showing = false;
	    }
	    
	    private void OpenLoadingWindow(LoadingViewType type, bool alwaysShow)
	    {
	        string prefabPath = string.Empty;
	        switch (type)
	        {
	            case LoadingViewType.GENERIC:
	            {
	                prefabPath = "Hail/Loading/GenericLoadingView";
	                break;
	            }
	            case LoadingViewType.SERVER:
	            {
	                prefabPath = "Hail/Loading/ServerLoadingView";
	                break;
	            }
	            case LoadingViewType.UI:
	            {
	                prefabPath = "Hail/Loading/UILoadingView";
	                break;
	            }
	            case LoadingViewType.DESYNC:
	            {
	                prefabPath = "Hail/Loading/GameplayDesyncThrobber";
	                break;
	            }
	            case LoadingViewType.INVISIBLE:
	            {
	                prefabPath = "Hail/Loading/InvisibleBlocker";
	                break;
	            }
	            case LoadingViewType.DIMMER:
	            {
	                prefabPath = "Hail/Loading/DimmerBlocker";
	                break;
	            }
				case LoadingViewType.FTE:
	            {
	                prefabPath = "Hail/Loading/FteBlocker";
	                break;
	            }
				case LoadingViewType.IAP:
	            {
	                prefabPath = "Hail/Loading/IAPLoadingView";
	                break;
	            }
	            case LoadingViewType.BLOCKING_THROBBER:
	            {
	                prefabPath = "Hail/Loading/GameplayBlockingThrobber";
	                break;
	            }
	            case LoadingViewType.NO_CONNECTION:
	            {
	                prefabPath = "Hail/Loading/HudSlowConnectionThrobber_0";
	                break;
	            }
	            case LoadingViewType.SLOW_CONNECTION_1:
	            {
	                prefabPath = "Hail/Loading/HudSlowConnectionThrobber_1";
	                break;
	            }
	            case LoadingViewType.SLOW_CONNECTION_2:
	            {
	                prefabPath = "Hail/Loading/HudSlowConnectionThrobber_2";
	                break;
	            }
	            default:
	            {
	                break;
	            }
	        }
	       
	        // The alwaysShow flag is stored on the view so later ShowLoading calls for other types
	        // leave it active.
	        LoadingViewController loadingCotroller = WindowsManager.Open<LoadingViewController>(prefabPath, UILayer.LOADING, false);
	        loadingCotroller.SetAlwaysShow(alwaysShow);
			_loadingDict[type] = loadingCotroller;
	    }
	}
}
