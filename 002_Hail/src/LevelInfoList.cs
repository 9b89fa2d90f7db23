using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The levels by name and what each one holds.
/// </summary>
public partial class LevelInfoList : MonoBehaviour
{
	public static LevelInfoList Instance { get; private set; }

	public Dictionary<string, LevelInfo> levelInfoList = new Dictionary<string, LevelInfo>();

	void Awake()
	{
		Instance = this;
	}

	/// <summary>
	/// An unknown level has no additive scene.
	/// </summary>
	public bool HasAdditiveScene(string level)
	{
		LevelInfo info;
		return levelInfoList.TryGetValue(level, out info) && info.hasAdditiveScene;
	}
}

public partial class LevelInfo
{
	public bool hasAdditiveScene;
}
