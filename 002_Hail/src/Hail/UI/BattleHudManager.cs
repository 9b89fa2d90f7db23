using UnityEngine;

namespace Hail.UI
{
	public class BattleHudManager : MonoBehaviour
	{
		public static BattleHudManager Instance { get; private set; }
	}
}
