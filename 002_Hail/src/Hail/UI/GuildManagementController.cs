/*
 * Declares an empty UI behaviour that adds nothing to UIMonoBehaviour.
 */
using BELNEZA.Keystone.UI;
using UnityEngine;

namespace Hail.UI
{
	public class GuildManagementController : UIMonoBehaviour
	{
	}
}
