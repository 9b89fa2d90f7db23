using System.Collections.Generic;

/// <summary>
/// A level's scene and its camera sequences: "&lt;level&gt;_idle", "&lt;level&gt;_intro" and
/// "&lt;level&gt;_replay_&lt;n&gt;" unless the level names its own.
/// </summary>
public partial class LevelInfoList
{
	LevelInfo Find(string level)
	{
		LevelInfo info;
		return level != null && levelInfoList.TryGetValue(level, out info) ? info : null;
	}

	/// <summary>The scene holding the level; a level with no entry is its own scene.</summary>
	public string GetLevelAsset(string level)
	{
		LevelInfo info = Find(level);
		return info != null && !string.IsNullOrEmpty(info.levelAsset) ? info.levelAsset : level;
	}

	public string GetLevelIdleSequence(string level, HailGame.GameTypes gameType)
	{
		LevelInfo info = Find(level);
		return info != null && !string.IsNullOrEmpty(info.idleSequence) ? info.idleSequence : level + "_idle";
	}

	public string GetLevelIntroSequence(string level, HailGame.GameTypes gameType)
	{
		LevelInfo info = Find(level);
		return info != null && !string.IsNullOrEmpty(info.introSequence) ? info.introSequence : level + "_intro";
	}

	public int GetReplayIdleSequenceCount(string level)
	{
		LevelInfo info = Find(level);
		return info != null && info.replayIdleSequences.Count > 0 ? info.replayIdleSequences.Count : 1;
	}

	public string GetLevelReplayIdleSequence(string level, int index)
	{
		LevelInfo info = Find(level);
		return info != null && index < info.replayIdleSequences.Count ? info.replayIdleSequences[index] : level + "_replay_" + index;
	}
}

public partial class LevelInfo
{
	public string levelAsset;
	public string idleSequence;
	public string introSequence;
	public List<string> replayIdleSequences = new List<string>();
}
