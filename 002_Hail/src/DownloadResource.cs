using System;
using System.Collections.Generic;
using UnityEngine;

using BELNEZA;
using BELNEZA.Client;

/// <summary>
/// Base for download backends; AssetManager waits on IsRequestComplete after RequestResource and
/// calls ReleaseRequest when it unloads a bundle.
/// </summary>
public abstract class DownloadResource : MonoBehaviour
{	
	public event Action<string> OnDownloadStart;
	public event Action<string, float> OnDownloadUpdate;
	public event Action<string> OnDownloadEnd;
	
	protected virtual void _OnDownloadStart(string id)
	{
		if(OnDownloadStart != null)
			OnDownloadStart(id);
	}
	
	protected virtual void _OnDownloadUpdate(string id, float progress)
	{
		if(OnDownloadUpdate != null)
			OnDownloadUpdate(id, progress);
	}
	
	protected virtual void _OnDownloadEnd(string id)
	{
		if(OnDownloadEnd != null)
			OnDownloadEnd(id);
	}

    public enum DLCType
    {
        DLC_None = 0,
            DLC_Preload,
            DLC_OnDemand
    }

	/// <summary>
	/// Nested type, distinct from UnityEngine.ResourceRequest used in AssetManager.
	/// </summary>
	public class ResourceRequest
	{
		public float progress;
	}
	/// <summary>
	/// Keyed by the same id passed to RequestResource, tracking progress per request.
	/// </summary>
	protected Dictionary<string, ResourceRequest> requestDictionary = new Dictionary<string, ResourceRequest>();
	
	/// <summary>
	/// Load a request downloaded Resource Bundle
	/// </summary>
    /// <param name="id">Identifier, can be UniqueID, PlayerPrefs key, Relative Path, etc.</param>
	public abstract void RequestResource(string id);

	/// <summary>
	/// Releases gameObject assets associated with a downloaded Resource Bundle
	/// </summary>
    /// <param name="id">Identifier, can be UniqueID, PlayerPrefs key, Relative Path, etc.</param>
	public abstract void ReleaseRequest(string id);

	/// <summary>
	/// Check the status of a download
	/// </summary>
	/// <param name="id">Identifier, can be UniqueID, PlayerPrefs key, Relative Path, etc.</param>
	public abstract bool IsRequestComplete(string id);

    public abstract bool IsEnabled();
}
