/// <summary>
/// The Android sign-in (Google Play Games). checkSignInDeclined is set when the player starts the
/// game and cleared on a quit to the title.
/// </summary>
public class AuthenticateAndroid : AuthenticationManager
{
	public static bool checkSignInDeclined = false;
}
