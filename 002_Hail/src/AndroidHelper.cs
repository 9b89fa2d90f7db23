/*
 * Implements the platform hooks on Android by calling Java APIs through Unity's JNI wrappers. Free
 * storage is read from StatFs on the app's persistent data path, and alert dialogs are built on
 * the activity's UI thread. The device ID is an MD5 hex digest of a hardware address string.
 * PlatformHelper.Initialize attaches this component, and the inherited Awake then registers it as
 * the shared instance.
 */
using System;
using System.Linq;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class AndroidHelper : PlatformHelper
{
	public AndroidHelper()
	{
	}

	public void Start()
	{

	}

	public override ulong GetFreeDiskspace()
	{
		int sdk = getSDKInt();
		
		using( AndroidJavaObject fs = new AndroidJavaObject("android.os.StatFs", Application.persistentDataPath) )
		{
			// Below API level 18 only the int-returning StatFs getters are called, so the block
			// size is widened to long before multiplying to keep the product from overflowing int;
			// from 18 on the long getters are used.
			if (sdk < 18) // 4.3
			{
				return (ulong)((long)fs.Call<int>("getBlockSize") * fs.Call<int>("getAvailableBlocks"));
			}
			else
			{
				return (ulong)(fs.Call<long>("getBlockSizeLong") * fs.Call<long>("getAvailableBlocksLong"));
			}
		}
	}

	public static int getSDKInt()
	{
		using( AndroidJavaClass vClass = new AndroidJavaClass("android.os.Build$VERSION") )
		{
			return vClass.GetStatic<int>("SDK_INT");
		}
	}

	public override void ShowMessagePopup(string header, string body)
	{
		AndroidJavaClass m_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject activity = m_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		
		// Android views may only be touched on the UI thread, so the dialog is built and shown
		// inside a runnable posted to the activity.
		activity.Call("runOnUiThread", new AndroidJavaRunnable(() => 
		                                                       {
			AndroidJavaObject alertDialogObject = new AndroidJavaObject("android/app/AlertDialog$Builder", activity);
			alertDialogObject.Call<AndroidJavaObject>("setTitle", header);
			alertDialogObject.Call<AndroidJavaObject>("setMessage", body);
			alertDialogObject.Call<AndroidJavaObject>("setCancelable", false);
			
			AndroidJavaObject alertDialog = alertDialogObject.Call<AndroidJavaObject>("create");
			alertDialog.Call("show");
		}));
	}

	public override void UpdateDeviceUniqueId()
	{
		// Passing true makes both halves of the ANDROID_ID condition false, so the ID comes from
		// the wlan0 address file or, if reading it throws, from Unity's device identifier.
		_deviceID = generateDeviceUniqueIdentifier(true);
	}

	/// <summary>
	/// Hashes the string's bytes in the platform default encoding and writes each of the 16 digest
	/// bytes as two lowercase hex digits, giving 32 characters; an empty input returns empty
	/// instead of a digest.
	/// </summary>
	private static string getMd5Hash(string input)
	{
		if (input == string.Empty)
			return string.Empty;

		var md5Hasher = new MD5CryptoServiceProvider();
		var data = md5Hasher.ComputeHash(Encoding.Default.GetBytes(input));

		var sb = new StringBuilder();
		for (int i = 0; i < data.Length; i++)
		{
			sb.Append(data[i].ToString("x2"));
		}
		
		return sb.ToString();
	}

	private static string generateDeviceUniqueIdentifier(bool oldBehavior)
	{
		string uniqueid = string.Empty;

		AndroidJavaClass m_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject activity = m_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

		bool useAndroid = true;

		if ((useAndroid && !oldBehavior) ||
		    (!useAndroid && uniqueid == string.Empty && oldBehavior))
		{
			AndroidJavaClass securityClass = new AndroidJavaClass("android.provider.Settings$Secure");
			string androidIdString = securityClass.GetStatic<string>("ANDROID_ID");
			AndroidJavaObject contentResolver = activity.Call<AndroidJavaObject>("getContentResolver");
			uniqueid = securityClass.CallStatic<string>("getString", contentResolver, androidIdString);
			if (uniqueid == null)
				uniqueid = string.Empty;
		}

		if (uniqueid == string.Empty)
		{
			// Fallback to MAC
			string MAC = "00000000000000000000000000000000";
			// On a read failure the platform's device identifier is used instead of the placeholder.
			try
			{
				var addressSourceFile = new StreamReader("/sys/class/net/wlan0/address");
				MAC = addressSourceFile.ReadLine();
				addressSourceFile.Close();
			}
			catch (Exception)
			{
				MAC = SystemInfo.deviceUniqueIdentifier;
			}
			
			// Colons are stripped so a form like aa:bb:cc becomes aabbcc before hashing.
			uniqueid = MAC.Replace(":", string.Empty);
		}

		return getMd5Hash(uniqueid);
	}
}
