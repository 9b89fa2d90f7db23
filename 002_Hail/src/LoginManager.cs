using System;
using UnityEngine;
using BELNEZA.Client;

/// <summary>
/// Starts the connection to the server and keeps the login steps' log; the callback runs once the
/// client's data has been downloaded. Calls in one frame make one login (two quits to the title in
/// one frame each refresh the title, and each refresh logs in).
/// </summary>
public partial class LoginManager : MonoBehaviour
{
	public static LoginManager Instance { get; private set; }

	public string Log { get; private set; }

	Action _onLoggedIn;
	int _loginFrame = -1;

	void Awake()
	{
		Instance = this;
	}

	public void Login(Action callback = null)
	{
		_onLoggedIn = callback ?? _onLoggedIn;
		if (_loginFrame == Time.frameCount) {
			return;
		}
		_loginFrame = Time.frameCount;
		Log = string.Empty;
		ClientManager.Instance.Connect();
	}

	public void AppendLog(string log)
	{
		Log += log + "\n";
		Debug.Log("[Login] " + log);
	}

	void OnClientDataDownloaded()
	{
		Action cb = _onLoggedIn;
		_onLoggedIn = null;
		if (cb != null) {
			cb();
		}
	}
}
