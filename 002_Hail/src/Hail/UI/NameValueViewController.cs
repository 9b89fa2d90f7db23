/*
 * Fills a name label and a value label, with an int overload formatted by ToString; an unassigned
 * label is skipped.
 */
using UnityEngine;
using TMPro;

namespace Hail.UI
{
	public class NameValueViewController : MonoBehaviour
	{

		[SerializeField]
		private TextMeshProUGUI Name;

		[SerializeField]
		private TextMeshProUGUI Value;

		public void Init(string name, string value)
		{
			if (Name != null)
			{
				Name.text = name;
			}

			if (Value != null)
			{
				Value.text = value;
			}
		}

		public void Init(string name, int value)
		{
			if (Name != null)
			{
				Name.text = name;
			}

			if (Value != null)
			{
				Value.text = value.ToString();
			}
		}
	}
}
