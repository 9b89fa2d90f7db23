/*
 * Stores checked state only as whether a mark object is active; with no mark, setting does nothing
 * and reading returns false.
 */
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using UnityEngine;

namespace BELNEZA.Keystone.UI
{
	public class CheckboxWidgetController : MonoBehaviour
	{
		[SerializeField]
		private GameObject _CheckedMark;

		public bool Checked()
		{
			if (_CheckedMark != null)
			{
				return _CheckedMark.activeInHierarchy;
			}

			return false;
		}


		public void SetCheck(bool isChecked)
		{
			if (_CheckedMark != null)
			{
				_CheckedMark.SetActive(isChecked);
			}
		}
	}
}
