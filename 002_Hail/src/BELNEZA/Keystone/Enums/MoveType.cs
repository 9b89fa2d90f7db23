namespace BELNEZA.Keystone.Enums
{
	/// <summary>
	/// How a unit moves; the values are the simulation's move types (AgentData.MoveType).
	/// </summary>
	public enum MoveType
	{
		STATIONARY,
		GROUND,
		FLYING,
		SPELL
	}
}
