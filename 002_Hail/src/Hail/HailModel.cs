namespace Hail
{
	public static class HailModel
	{
		/// <summary>A tower's objective register; the king tower is 4 (AISystem.KING_TOWER_OBJECTIVE).</summary>
		public enum EnumObjectiveType
		{
			KING = BELNEZA.Simulation.AISystem.KING_TOWER_OBJECTIVE
		}
	}
}
