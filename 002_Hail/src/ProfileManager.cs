/*
 * Publishes the most recently awakened ProfileManager as the static instance before base Awake
 * runs, and ignores connection-state changes.
 */
using BELNEZA.Client;
using BELNEZA.Client.Model;

public class ProfileManager : ClientListener
{
	static ProfileManager _instance;
    public static ProfileManager Instance
    {
        get { return _instance;  }
    }

    public override void Awake()
    {
        _instance = this;
        base.Awake();
    }

    public override void OnConnectionStateChange(ConnectionState state)
    {
    }

}
