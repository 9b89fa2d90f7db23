using System.Collections.Generic;


namespace BELNEZA.Simulation
{
	/// <summary>
	/// This is a different type from BELNEZA.Keystone.Services.IGamedataProvider. The names differ
	/// only in the case of the D.
	/// </summary>
	public interface IGameDataProvider
	{
		// Methods
		int GetInitialManaForPlayer();
		int GetManaInterval();
		int GetMaxMana();
		int GetUseCardCooldown();
		int GetEscalationMultiplier();
		int GetRegularTimer();
		int GetEscalationTimer();
		int GetOvertimeLength();
		Dictionary<string, string> GetUnitJSONDictionary();

		/// <summary>
		/// Returns the raw string, and the caller parses it.
		/// </summary>
		string GetConstant(string id);

		// Cards
		AICardModel GetCardModel(string id);

		// Units
		AIUnitModel GetUnitModel(string id);

		// Layouts
		List<IntVector2> GetAILayout(string id);

		// Bot Data
		AIBotBehaviourData GetBotData();

		// Programs
		List<AIProgramData> GetAIPrograms();
	}
}
