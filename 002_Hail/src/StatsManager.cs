/*
 * Keeps the last UserStat passed to OnStatsUpdate, exposed through Stat, and registers itself as
 * the static instance in Awake; Stat stays null until the first update.
 */
using BELNEZA.Client;
using BELNEZA.Client.Model;

public class StatsManager : ClientListener
{
	static StatsManager _instance;
	public static StatsManager Instance
	{
		get { return _instance;  }
	}

	UserStat _userStat;
	public UserStat Stat
	{
		get
		{
			return _userStat;
		}
	}

	public override void Awake()
	{
		_instance = this;
		base.Awake();
	}

	public override void OnConnectionStateChange( ConnectionState state )
	{
	}

	public void OnStatsUpdate( UserStat userStat )
	{
		_userStat = userStat;
	}
}
