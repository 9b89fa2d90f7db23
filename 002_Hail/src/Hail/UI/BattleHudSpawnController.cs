using UnityEngine;

namespace Hail.UI
{
	public class BattleHudSpawnController : MonoBehaviour
	{
	}
}
