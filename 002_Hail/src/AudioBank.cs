using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A named set of sound events, registered together by AudioManager.LoadAudioBank.
/// </summary>
public class AudioBank : MonoBehaviour
{
	[Serializable]
	public class Entry
	{
		public string id;
		public AudioEvent audioEvent;
	}

	public List<Entry> audiobankList;
}
