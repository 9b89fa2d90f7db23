/*
 * Keeps a shared static list of log entries, each holding text and an optional id; Log appends and
 * Clear empties. A null id leaves the entry's id as an empty string.
 */
using UnityEngine;
using System.Collections.Generic;

public class MeshBatcherLog
{
	public class MeshBatcherLogItem
	{
		public string id = string.Empty;
		public string logInfo;
	}

	public MeshBatcherLog ()
	{
		
	}

	public static List<MeshBatcherLogItem> meshBatcherLog = new List<MeshBatcherLogItem>();

	public static void Clear()
	{
		meshBatcherLog.Clear ();
	}

	public static void Log(string s, string id = null)
	{
		MeshBatcherLogItem item = new MeshBatcherLogItem ();
		item.logInfo = s;
		if (id != null)
			item.id = id;

		meshBatcherLog.Add (item);
	}
}
