using UnityEngine;
using BELNEZA.Client.Gamedata;

/// <summary>
/// Mirrors the game's achievements to the platform's game service.
/// </summary>
public partial class AchievementsManager : MonoBehaviour
{
	public static AchievementsManager Instance { get; private set; }

	void Awake()
	{
		Instance = this;
	}

	public void UpdateAchievement(AchievementData data, float progress)
	{
		if (data == null || !Social.localUser.authenticated) {
			return;
		}
		Social.ReportProgress(data.Id, progress, null);
	}
}
