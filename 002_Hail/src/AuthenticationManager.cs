using System;
using UnityEngine;

/// <summary>
/// Signs the player in to the platform's game service before the server login. The callback
/// always runs: true when signed in, false otherwise.
/// </summary>
public partial class AuthenticationManager : MonoBehaviour
{
	public enum AuthenticationState
	{
		NONE,
		AUTHENTICATING,
		AUTHENTICATED,
		FAILED,
	}

	public static AuthenticationManager Instance { get; private set; }

	public bool initialized = false;

	public AuthenticationState AuthState { get; protected set; }

	protected virtual void Awake()
	{
		Instance = this;
	}

	public void Authenticate(Action<bool> callback, bool interactive)
	{
		initialized = true;
		AuthState = AuthenticationState.AUTHENTICATING;
		Social.localUser.Authenticate((bool success) => {
			AuthState = success ? AuthenticationState.AUTHENTICATED : AuthenticationState.FAILED;
			if (callback != null) {
				callback(success);
			}
		});
	}
}
