namespace BELNEZA.Client.Service
{
	/// <summary>
	/// Element types of the reconnect and start-game messages' lists (ClientProductService.cs);
	/// no code reads those messages or names a field of these, so they carry none.
	/// </summary>
	public class PlayerInfo
	{
	}

	public class EquippedAbilityData
	{
	}

	public class EmpoweredAbilityData
	{
	}
}
