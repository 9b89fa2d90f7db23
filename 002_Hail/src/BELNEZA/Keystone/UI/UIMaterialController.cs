using UnityEngine;
using UnityEngine.UI;

namespace BELNEZA.Keystone.UI
{
	/// <summary>
	/// Greys out the graphic on its object: desaturation 0 is full colour, 1 is grey. It goes to the
	/// graphic's material, when it has one, as the "_Desaturation" value.
	/// </summary>
	public class UIMaterialController : MonoBehaviour
	{
		[SerializeField] private float _Desaturation;

		public float desaturation
		{
			get { return _Desaturation; }
			set
			{
				_Desaturation = value;
				Graphic graphic = GetComponent<Graphic>();
				if (graphic != null && graphic.material != null)
				{
					graphic.material.SetFloat("_Desaturation", value);
				}
			}
		}
	}
}
