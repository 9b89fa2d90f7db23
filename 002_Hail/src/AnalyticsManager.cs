using UnityEngine;
using BELNEZA.Client;
using BELNEZA.Telemetry;

/// <summary>
/// Reports the player's events (chat messages, nickname changes) to the game's analytics, under
/// the player's id once it is known.
/// </summary>
public partial class AnalyticsManager : MonoBehaviour
{
	public static AnalyticsManager Instance { get; private set; }

	string _userId;

	void Awake()
	{
		Instance = this;
	}

	public void SetupUserId()
	{
		_userId = ClientManager.Instance.User.Id;
	}

	public void ReportUserEvent(string nickname)
	{
		Report("user_nickname", nickname);
	}

	public void ReportChatEvent(string channel, string channelId, int length)
	{
		Report("chat_message", channel + ":" + channelId + ":" + length);
	}

	void Report(string type, string value)
	{
		if (TelemetryManager.Instance != null) {
			TelemetryManager.Instance.Send(new AnalyticsEvent { eventType = type, e_user_id = _userId, e_object = value });
		}
	}
}
