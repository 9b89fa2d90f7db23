// Stand-in for the Unity engine's Android bridge (AndroidJavaObject/AndroidJavaClass): answers as
// an Android 8 device for the few Java classes the game reaches; the free space is the host's.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public delegate void AndroidJavaRunnable();

	public class AndroidJavaObject : IDisposable
	{
		const long BLOCK_SIZE = 4096;

		readonly string _class;
		readonly object[] _args;
		readonly Dictionary<string, object> _fields = new Dictionary<string, object>();

		public AndroidJavaObject(string className, params object[] args)
		{
			_class = className.Replace('/', '.');
			_args = args;
		}

		object Invoke(string method, object[] args)
		{
			switch (_class + "#" + method)
			{
				case "android.os.StatFs#getBlockSize":
				case "android.os.StatFs#getBlockSizeLong":
					return BLOCK_SIZE;
				case "android.os.StatFs#getAvailableBlocks":
				case "android.os.StatFs#getAvailableBlocksLong":
					return new DriveInfo(Path.GetFullPath((string)_args[0])).AvailableFreeSpace / BLOCK_SIZE;
				case "android.os.Build$VERSION#SDK_INT":
					return 26;
				case "com.unity3d.player.UnityPlayer#currentActivity":
					return new AndroidJavaObject("android.app.Activity");
				case "android.app.Activity#runOnUiThread":
					((AndroidJavaRunnable)args[0])();
					return null;
				case "android.app.Activity#getContentResolver":
					return new AndroidJavaObject("android.content.ContentResolver");
				case "android.provider.Settings$Secure#ANDROID_ID":
					return "android_id";
				case "android.provider.Settings$Secure#getString":
					return SystemInfo.deviceUniqueIdentifier;
				case "android.app.AlertDialog$Builder#setTitle":
				case "android.app.AlertDialog$Builder#setMessage":
				case "android.app.AlertDialog$Builder#setCancelable":
					_fields[method] = args[0];
					return this;
				case "android.app.AlertDialog$Builder#create":
					return this;
				case "android.app.AlertDialog$Builder#show":
					Debug.Log("[Android dialog] " + Field("setTitle") + ": " + Field("setMessage"));
					return null;
			}
			// A class and method pair that is not listed above throws a plain Exception in this
			// stub, where Unity throws an AndroidJavaException.
			throw new Exception("java.lang.NoSuchMethodError: " + _class + "." + method);
		}

		object Field(string name)
		{
			object value;
			return _fields.TryGetValue(name, out value) ? value : null;
		}

		static T Convert<T>(object value)
		{
			return value == null ? default(T) : (T)System.Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
		}

		static T As<T>(object value)
		{
			return value is T t ? t : Convert<T>(value);
		}

		public void Call(string methodName, params object[] args)
		{
			Invoke(methodName, args);
		}

		public T Call<T>(string methodName, params object[] args)
		{
			return As<T>(Invoke(methodName, args));
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			return As<T>(Invoke(methodName, args));
		}

		public T GetStatic<T>(string fieldName)
		{
			return As<T>(Invoke(fieldName, new object[0]));
		}

		/// <summary>
		/// Dispose does nothing here because no Java reference is held, unlike Unity, where it
		/// releases the global reference to the Java object.
		/// </summary>
		public void Dispose()
		{
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}
}
