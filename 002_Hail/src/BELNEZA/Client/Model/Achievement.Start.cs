using BELNEZA.Client.Gamedata;

namespace BELNEZA.Client.Model
{
	public partial class Achievement
	{
		/// <summary>The game data row of this achievement; null when the data has none.</summary>
		public AchievementData GetAchievementData()
		{
			return GamedataManager.Instance.Gamedata.Achievements.FindByPK(ID);
		}
	}
}
