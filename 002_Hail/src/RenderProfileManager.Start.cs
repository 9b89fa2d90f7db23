using System;
using UnityEngine;
using BELNEZA.Client;
using BELNEZA.Client.Model;

public partial class RenderProfileManager
{
	public enum GFXQualitySetting
	{
		SERVER,
		LOW,
		HIGH,
	}

	/// <summary>Where the profile comes from: the server's choice for the device, or a fixed one.</summary>
	public static GFXQualitySetting gfxQualitySetting = GFXQualitySetting.SERVER;

	public static RenderProfile GetActiveProfile()
	{
		return Instance != null ? Instance.ActiveProfile : null;
	}

	/// <summary>Chooses the active profile (asking the server for this device's) and calls back.</summary>
	public void GetActiveProfile(Action callback)
	{
		if (gfxQualitySetting != GFXQualitySetting.SERVER) {
			bool high = gfxQualitySetting == GFXQualitySetting.HIGH;
			ActiveProfile = new RenderProfile { _id = gfxQualitySetting.ToString(), enviro_detail = high ? "High" : "Low", system_quality = high ? "Good" : RenderProfile.FASTEST };
			callback();
			return;
		}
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
