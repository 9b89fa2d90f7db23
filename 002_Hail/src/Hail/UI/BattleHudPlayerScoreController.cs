using System;
using TMPro;
using UnityEngine;

namespace Hail.UI
{
	/// <summary>
	/// The crown callout when a side scores: shows the side's name and its score before, then plays
	/// up to the new score and calls back; the outro removes it.
	/// </summary>
	public class BattleHudPlayerScoreController : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI _NameText;
		[SerializeField] private TextMeshProUGUI _ScoreText;
		[SerializeField] private float _ScoreDelay = 1f;

		public int Score { get; private set; }

		public void Init(int score, string nickname)
		{
			Score = score;
			if (_NameText != null)
				_NameText.text = nickname;
			if (_ScoreText != null)
				_ScoreText.text = score.ToString();
		}

		public void Play(int score, Action onComplete)
		{
			OZ.GameplayUtility.Delay(this, _ScoreDelay, () =>
			{
				Init(score, _NameText != null ? _NameText.text : string.Empty);
				if (onComplete != null)
					onComplete();
			});
		}

		public void PlayOutro()
		{
			OZ.GameplayUtility.Delay(this, _ScoreDelay, () => Destroy(gameObject));
		}
	}
}
