using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The levels by name and what each one holds, read from the Resources file LevelInfoList.
/// </summary>
public partial class LevelInfoList : MonoBehaviour
{
	public static LevelInfoList Instance { get; private set; }

	public Dictionary<string, LevelInfo> levelInfoList = new Dictionary<string, LevelInfo>();

	void Awake()
	{
		Instance = this;
		TextAsset data = Resources.Load<TextAsset>("LevelInfoList");
		if (data != null)
		{
			levelInfoList = JsonConvert.DeserializeObject<Dictionary<string, LevelInfo>>(data.text);
		}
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
