/*
 * Tower variant of the health bar. Enemy bars are shown with an intro from the start, while
 * player-owned bars stay hidden until the first hit reveals them. The health text is moved into a
 * container that depends on the owner.
 */
using Debug = UnityEngine.Debug;

using UnityEngine;
using TMPro;
using UnityEngine.UI;
using BELNEZA.Keystone;

namespace Hail.UI
{
	public class HealthBarTowerController : HealthBarBaseController
	{
		[SerializeField] private float PlayerOffset = 4;
		[SerializeField] private float EnemyOffset = 4;
		protected const string ANIM_STATE_INTRO = "HealthBarTower_Intro";
		[SerializeField] private Transform PlayerHealthTextContainer = null;
		[SerializeField] private Transform EnemyHealthTextContainer = null;

		public override void InternalInit()
		{
			base.InternalInit();

			if (_playerOwner)
			{
				_yOffset = PlayerOffset;

				// The container state is set again here because Init calls InternalInit after
				// assigning _playerOwner, while OnStart runs before that assignment.
				if (Container != null)
				{
					Container.SetActive(false);
				}

				if (PlayerHealthTextContainer != null && HealthAmountText != null)
				{
					HealthAmountText.transform.SetParent(PlayerHealthTextContainer);
					// Reset after reparenting so the text sits at the container's origin.
					HealthAmountText.transform.localPosition = Vector3.zero;
				}
			}
			else
			{
				_yOffset = EnemyOffset;

				if (Container != null)
				{
					Container.SetActive(true);
				}

				if (EnemyHealthTextContainer != null && HealthAmountText != null)
				{
					HealthAmountText.transform.SetParent(EnemyHealthTextContainer);
					HealthAmountText.transform.localPosition = Vector3.zero;
				}
			}
		}

		protected override void OnStart()
		{
			if (_playerOwner)
			{
				if (Container != null)
				{
					Container.SetActive(false);
				}
			}
			else
			{
				if (Container != null)
				{
					Container.SetActive(true);
				}

				StateAnimation.Play(ANIM_STATE_INTRO);
			}

			_currentState = BarState.Undamaged;
		}

		protected override void UpdadeVisibility(bool hide = false)
		{
			if (Container != null)
			{
				// Undamaged player bars ignore visibility requests, so RefreshPosition cannot show
				// them before the first hit.
				if (!_playerOwner || (_playerOwner && _currentState == BarState.Damaged))
				{
					Container.SetActive(!hide);
				}
			}
		}

		protected override void OnFirstHit()
		{
			// Only player bars react here; enemy bars already played their intro in OnStart.
			if (_playerOwner)
			{
				if (Container != null)
				{
					Container.SetActive(true);
				}

				StateAnimation.Play(ANIM_STATE_INTRO);
			}
		}
	}
}
