/// <summary>
/// Named integer status codes held as public static fields; they are not readonly, so any code can
/// reassign them.
/// </summary>
public class ClientErrorCodes {
	public static int TOKEN_EXPIRE_STATUS_CODE = 420;
    public static int STATUS_MAINTENANCE_MODE = 430;
	public static int STATUS_FORCE_UPDATE = 440;
	public static int INVALID_SESSION_FORCE_LOGOUT = 450;
	public static int CONFLICT = 409;
	public static int FORBIDDEN = 403;
	public static int DATA_UPDATE = 480;

}
