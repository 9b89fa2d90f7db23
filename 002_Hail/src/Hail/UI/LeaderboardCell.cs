/*
 * Abstract base for leaderboard row cells. Subclasses call InitBase to fill the shared position
 * text, the rank-change arrow and the top-three place icon, and SetIcon swaps the score-type
 * sprite. _PositionText is written without a null check, so every cell prefab needs it; the other
 * shared fields are optional.
 */
using Packages.UITween.Scripts;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Keystone.UI;

namespace Hail.UI {

	public abstract class LeaderboardCell : ScrollViewCell {
		[SerializeField]
		protected TextMeshProUGUI _PositionText;
		[SerializeField]
		protected Image _PositionIcon;
		[SerializeField]
		protected LeaderboardProgressIcon _ProgressIcon;
		[SerializeField]
		protected Image _ScoreTypeIcon;
		[SerializeField]
		protected GameObject _ColorLayer;

		protected void InitBase (int position, int posChange = 0) {
			_PositionText.text = position.ToString();
			// Subclasses set the arrow's visibility after calling InitBase, so this check sees the
			// state left by the prefab or by a previous Init on the same cell.
			if (_ProgressIcon != null && _ProgressIcon.gameObject.activeSelf) {
				_ProgressIcon.SetProgressValue(posChange);
			}
			if (_PositionIcon != null) {
				// Places 1 to 3 load a numbered place sprite. If loading fails, the icon keeps its
				// previous sprite and visibility. Place 4 and below hides it.
				if (position <= 3) {
					Sprite positionIconSprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/Leaderboards/icon_leaderboard_place_" + position, false, false, false);
					if (positionIconSprite != null) {
						_PositionIcon.sprite = positionIconSprite;
						_PositionIcon.gameObject.SetActive(true);
					}
				}
				else {
					_PositionIcon.gameObject.SetActive(false);
				}
			}
		}

		public void SetIcon (Sprite icon) {
			if (_ScoreTypeIcon != null) {
				_ScoreTypeIcon.sprite = icon;
			}
		}
	}
}
