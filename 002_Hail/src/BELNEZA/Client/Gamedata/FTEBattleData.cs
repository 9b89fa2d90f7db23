using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
	public class FTEBattleWrapper : BaseGameData<FTEBattleData, int>
	{
	}

	/// <summary>
	/// A scripted first-time battle, numbered from 1: the bot that plays it and its battle mode.
	/// </summary>
	public class FTEBattleData
	{
		[JsonProperty("id")]
		public int ID;
		[JsonProperty("bot")]
		public string BotBehaviourId;
		[JsonProperty("mode")]
		public DataBattleMode GameMode;
	}
}
