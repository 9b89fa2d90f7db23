/*
 * Base Unity component for platform services, kept as a single instance that survives scene loads,
 * with virtual hooks that do nothing or report unlimited disk space unless a subclass overrides
 * them. Initialize finds or creates the PlatformHelper object and adds the Android subclass, whose
 * Awake registers it as Instance before a fresh random GUID replaces its device ID.
 * DoWeHaveEnoughDiskSpace compares a requirement against free space and shows a localized popup
 * when short.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using BELNEZA;

public class PlatformHelper : MonoBehaviour
{
	[System.Serializable]
	public class BundleSizeInfo
	{
		[JsonProperty(PropertyName="bundleId")]
		public String id = string.Empty;
		[JsonProperty(PropertyName="bundleSize")]
		public ulong bundleSize;
	}
	
	public static List<BundleSizeInfo> bundleSizeList = new List<BundleSizeInfo>();
	
	protected static PlatformHelper _instance;
	public static PlatformHelper Instance
	{
		get
		{
			return _instance;
		}
	}

	protected string _deviceID = string.Empty;
	public string DeviceID
	{
		get 
		{
			return _deviceID;
		}
	}

	//---------------------------------------------------------------
	void Awake()
	{
		_instance = this;
		_deviceID = SystemInfo.deviceUniqueIdentifier;
		DontDestroyOnLoad(this);
	}
	//---------------------------------------------------------------
	public static void Initialize()
	{
		bundleSizeList.Clear();
		GameObject platformHelperGO = GameObject.Find("PlatformHelper");
		if (null == platformHelperGO)
		{
			platformHelperGO = new GameObject();
			platformHelperGO.name = "PlatformHelper";
		}
		platformHelperGO.AddComponent<AndroidHelper>();
		// This relies on Awake having already set Instance during AddComponent.
		Instance._deviceID = Guid.NewGuid().ToString();
	}
	//---------------------------------------------------------------
	public virtual ulong GetFreeDiskspace()
	{
		return ulong.MaxValue;
	}
	//---------------------------------------------------------------
	public bool DoWeHaveEnoughDiskSpace(ulong spaceRequired = 0)
	{
		string path = AssetManager.Instance.GetBundlePath();
		
		// add 20 MB headroom
		spaceRequired += 20 * 1000 * 1000;
		
		// convert to MB
		spaceRequired /= 1024 * 1024;
		
		// Both sides are truncated to whole MiB. Example: a requirement of 0 becomes 20,000,000
		// bytes, or 19 MiB; with 15 MiB free, the popup reports 4 MiB needed.
		ulong freeSpaceMB = GetFreeDiskspace() / (1024 * 1024);
		
		if (spaceRequired > freeSpaceMB)
		{
			ulong spaceNeededMB = spaceRequired - freeSpaceMB;
			
			string body = LocalizationManager.Instance.Localize("ID_BOOT_INSUFFICENT_STORAGE_DESC");
			string header = LocalizationManager.Instance.Localize("ID_BOOT_INSUFFICIENT_STORAGE_TITLE");
			
			string msg = String.Format(body, spaceNeededMB);
			
			ShowMessagePopup(header, msg);
			
			return false;
		}
		
		return true;
	}
	//---------------------------------------------------------------
	public virtual void ShowMessagePopup(string header, string body)
	{
		return;
	}
	//---------------------------------------------------------------
	public virtual void UpdateDeviceUniqueId()
	{
		return;
	}
}
