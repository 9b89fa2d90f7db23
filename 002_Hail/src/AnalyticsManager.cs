using UnityEngine;
using BELNEZA.Client;

/// <summary>
/// Reports the player's id and a few player events to the crash and attribution services.
/// </summary>
public partial class AnalyticsManager : MonoBehaviour
{
	public static AnalyticsManager Instance { get; private set; }

	void Awake()
	{
		Instance = this;
	}

	public void SetupUserId()
	{
		if (ClientManager.Instance != null && ClientManager.Instance.User != null) {
			Fabric.Crashlytics.Crashlytics.SetUserIdentifier(ClientManager.Instance.User.ID);
		}
	}

	public void ReportUserEvent(string nickname)
	{
		Fabric.Crashlytics.Crashlytics.SetKeyValue("nickname", nickname);
	}

	public void ReportChatEvent(string channel, string channelId, int length)
	{
		Debug.Log(string.Format("[Analytics] chat {0} {1} {2}", channel, channelId, length));
	}
}
