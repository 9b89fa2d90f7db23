/*
 * Toggles a dimmer overlay object, hidden from Awake on, and can move it above its siblings or
 * change its image alpha.
 */
using UnityEngine;

namespace BELNEZA.Keystone.UI
{
	public class DimmerController : MonoBehaviour
	{

		public GameObject DimmerObject;
		public UnityEngine.UI.Image DimmerImage;

		public void Awake()
		{
			EnableDimmer(false);
		}

		public void EnableDimmer(bool enable)
		{
			DimmerObject.SetActive(enable);
		}

		public void SetAsLastSibling()
		{
			DimmerObject.transform.SetAsLastSibling();
		}

		public void SetDimmerOpacity(float opacity)
		{
			// Only alpha changes; RGB is kept.
			Color c = new Color(DimmerImage.color.r, DimmerImage.color.g, DimmerImage.color.b, opacity);

			DimmerImage.color = c;
		}
	}
	
}
