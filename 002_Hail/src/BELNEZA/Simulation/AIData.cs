namespace BELNEZA.Simulation
{
	/// <summary>
	/// Spawn objectives and card rarities. An objective doubles as the AIAgent.ProgramStates value
	/// that picks the parent's spawn list in AIConfig_Spawn: AGGRO the on-spawn list, MOVE the
	/// act list, DEFEND the on-death list and SPAWNER the custom list; SPAWNER is also the king
	/// tower's objective, the base that SpawnFromBase throws from.
	/// </summary>
	public static class AIData
	{
		public const int OBJECTIVE_AGGRO = 1;
		public const int OBJECTIVE_MOVE = 2;
		public const int OBJECTIVE_DEFEND = 3;
		public const int OBJECTIVE_SPAWNER = 4;

		public enum cardRarities
		{
			COMMON,
			RARE,
			EPIC,
			LEGENDARY
		}
	}
}
