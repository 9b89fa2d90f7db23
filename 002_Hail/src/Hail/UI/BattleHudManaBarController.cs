using UnityEngine;

namespace Hail.UI
{
	public class BattleHudManaBarController : MonoBehaviour
	{
		public class UpdateConfig
		{
			public HailGame.PlayerTags owner;
			public int currentMana;
			public int ticksPerMana;
		}
	}
}
