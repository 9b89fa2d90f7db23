namespace BELNEZA.Simulation {
	public partial class AISystem {
		/// <summary>The local player's team (at the bottom of the field) and the other.</summary>
		public const int TeamGoodGuys = (int)Team.LEFT;
		public const int TeamBadGuys = (int)Team.RIGHT;
	}
}
