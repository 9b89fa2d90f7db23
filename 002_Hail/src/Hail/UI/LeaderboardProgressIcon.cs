/*
 * Shows a rank change as an equal sign for zero, or as a coloured arrow with the absolute amount.
 * It does nothing unless all three of its visuals are assigned.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Hail.UI {

	public class LeaderboardProgressIcon : MonoBehaviour {

		[SerializeField]
		private Image _EqualIcon;
		[SerializeField]
		private Image _ProgressIcon;
		[SerializeField]
		private TextMeshProUGUI _ProgressNumber;

		/// <summary>
		/// A reused scale vector whose y alone changes, so the arrow is flipped vertically or not.
		/// </summary>
		private Vector3 _invertScale = new Vector3(1, -1, 1);

		public void SetProgressValue (int progress) {

			// No data.
			if(_EqualIcon == null || _ProgressIcon == null || _ProgressNumber == null) {
				return;
			}

			if(progress == 0) {
				_EqualIcon.gameObject.SetActive(true);
				_ProgressIcon.gameObject.SetActive(false);
				_ProgressNumber.gameObject.SetActive(false);
			}
			else {

				_EqualIcon.gameObject.SetActive(false);
				_ProgressIcon.gameObject.SetActive(true);
				_ProgressNumber.gameObject.SetActive(true);

				// A rise is green with y scale -1, and a drop is red with y scale 1. For example,
				// 3 shows a green flipped arrow with the text 3, and -4 shows a red unflipped
				// arrow with the text 4.
				if (progress > 0) {
					_ProgressNumber.color = Color.green;
					_ProgressIcon.color = Color.green;
					_invertScale.y = -1;
				}
				else {
					_ProgressNumber.color = Color.red;
					_ProgressIcon.color = Color.red;
					_invertScale.y = 1;
				}

				_ProgressIcon.rectTransform.localScale = _invertScale;
				_ProgressNumber.text = Mathf.Abs(progress).ToString();
				_ProgressNumber.SetMaterialDirty();
			}
		}
	}
}
