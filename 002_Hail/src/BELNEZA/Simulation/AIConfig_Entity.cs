namespace BELNEZA.Simulation
{
	/// <summary>
	/// Register values the battle client compares with: objectives (0 none, 4 the king tower),
	/// agent types (0 a fighting unit, 1 a tower's core) and move types (1 a ground troop, 3 a
	/// spell).
	/// </summary>
	public static class AIConfig_Entity
	{
		public static class ObjectiveTypes
		{
			public const int NONE = 0;
			public const int KING = AISystem.KING_TOWER_OBJECTIVE;
		}

		public static class AgentTypes
		{
			public const int MELEE = 0;
			public const int CORE = 1;
		}

		public static class MoveTypes
		{
			public const int NPC = 1;
			public const int PROJECTILE = 3;
		}
	}
}
