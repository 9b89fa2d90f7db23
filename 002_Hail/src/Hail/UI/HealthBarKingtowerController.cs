using Debug = UnityEngine.Debug;

using UnityEngine;
using TMPro;
using UnityEngine.UI;
using BELNEZA.Keystone;

namespace Hail.UI
{
	public class HealthBarKingTowerController : HealthBarBaseController
	{
		[SerializeField] private float PlayerOffset = 4;
		[SerializeField] private float EnemyOffset = 4;
		protected const string ANIM_STATE_INTRO = "TowerKingIntro";
		protected const string ANIM_STATE_DAMAGED = "TowerKingDamaged";

		private bool _playedIntro = false;
		private bool _playFirstHit = false;

		public override void InternalInit()
		{
			if (_playerOwner)
			{
				_yOffset = PlayerOffset;
			}
			else
			{
				_yOffset = EnemyOffset;
			}
		}

		/// <summary>
		/// If the object was disabled before the intro finished, enabling it replays the intro.
		/// </summary>
		private void OnEnable()
		{
			// Just make sure the initialization is enforced, in case the object gets disabled
			if (!_playedIntro)
			{
				OnStart();
			}
		}

		protected override void OnStart()
		{
			if (StateAnimation != null)
			{
				StateAnimation.Play(ANIM_STATE_INTRO);

				StartCoroutine(StateAnimation.PlayWithCallback(ANIM_STATE_INTRO,
				() =>
				{
					_playedIntro = true;

					// Only play the hit animation after the intro is finished (first hit may have occured because this method is invoked by OnEnable)
					if (_playFirstHit)
					{
						OnFirstHit();
					}
				}
				));
			}
		}

		protected override void OnFirstHit()
		{
			if (_playedIntro)
			{
				if (StateAnimation != null)
				{
					StateAnimation.Play(ANIM_STATE_DAMAGED);
				}
			}
			else
			{
				_playFirstHit = true;
			}
		}
	}
}
