using UnityEngine;

namespace Hail.UI
{
	public class BattleHudManaBarController : MonoBehaviour
	{
		public class UpdateConfig
		{
			public HailGame.PlayerTags owner;
			public float currentMana;
			public float ticksPerMana;
		}
	}
}
