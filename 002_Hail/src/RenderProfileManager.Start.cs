using System;
using UnityEngine;
using BELNEZA.Client;
using BELNEZA.Client.Model;

public partial class RenderProfileManager
{
	public enum GFXQualitySetting
	{
		SERVER,
	}

	/// <summary>Where the profile comes from: the server picks it for the device.</summary>
	public static GFXQualitySetting gfxQualitySetting = GFXQualitySetting.SERVER;

	public static RenderProfile GetActiveProfile()
	{
		return Instance != null ? Instance.ActiveProfile : null;
	}

	/// <summary>Asks the server for this device's profile, makes it the active one and calls back.</summary>
	public void GetActiveProfile(Action callback)
	{
		DeviceConfig device = new DeviceConfig {
			Model = SystemInfo.deviceModel,
			GPU = SystemInfo.graphicsDeviceName,
			CPU = SystemInfo.processorType,
			OS = SystemInfo.operatingSystem,
			Ram = SystemInfo.systemMemorySize,
		};
		ClientManager.Instance.UserService.GetServerProfile(device, (err, profile) => {
			if (err == null && profile != null) {
				ActiveProfile = profile;
			}
			callback();
		});
	}
}
