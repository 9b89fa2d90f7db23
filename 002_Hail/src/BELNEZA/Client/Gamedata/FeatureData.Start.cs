using BELNEZA.Client.Model;
using BELNEZA.Keystone.Services;

namespace BELNEZA.Client.Gamedata
{
	public partial class FeatureUnlockWrapper
	{
		/// <summary>A feature stays locked until the player reaches its level and league; one with no row is open.</summary>
		public bool IsLocked(string featureId)
		{
			FeatureData feature = GetFeatureDataForID(featureId);
			if (feature == null) {
				return false;
			}
			UserStat stat = ServiceLocator.Get<IUserStatProvider>().UserStat;
			return stat.Level.GetValue() < feature.Level || stat.League.GetValue() < feature.League;
		}
	}
}
