// Stand-in for Fabric Crashlytics (Fabric.Crashlytics): what it is given is logged and kept, and
// nothing is sent.
using System.Collections.Generic;
using UnityEngine;

namespace Fabric.Crashlytics
{
	public static class Crashlytics
	{
		/// <summary>
		/// These stores exist only in this stub; the real Crashlytics class exposes none of them.
		/// </summary>
		public static readonly Dictionary<string, string> Keys = new Dictionary<string, string>();
		public static readonly List<string> Exceptions = new List<string>();
		public static string UserIdentifier { get; private set; }

		public static void SetKeyValue(string key, string value)
		{
			Keys[key] = value;
			Debug.Log("Crashlytics: " + key + " = " + value);
		}

		public static void SetUserIdentifier(string identifier)
		{
			UserIdentifier = identifier;
			Debug.Log("Crashlytics: user " + identifier);
		}

		public static void RecordCustomException(string name, string reason, string stackTraceString)
		{
			Exceptions.Add(name + ": " + reason + "\n" + stackTraceString);
			Debug.Log("Crashlytics: recorded " + name + ": " + reason);
		}
	}
}
