/// <summary>
/// Values the battle presentation compares with a unit's registers: the simulation's move types
/// (0 building, 1 ground, 2 air, 3 spell, which has no health), agent types and program states.
/// </summary>
public static class Data
{
	public static class MoveTypes
	{
		public const int TURRET = 0;
		public const int GROUND = 1;
		public const int AIR = 2;
		public const int OBSTACLE = 3;
	}

	public static class AgentTypes
	{
		public const int COMBAT = 0;
	}

	public enum ProgramIndexes
	{
		CONTROLLED = BELNEZA.Simulation.AIAgent.ACT_STATE
	}
}
