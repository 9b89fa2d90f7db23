/*
 * Keeps a screen-space health bar over an actor, showing the shield value first and the health
 * value once the shield is gone. Init finds the anchor transform on the actor, stores the maxima
 * and draws the starting values and colors. It also lets subclasses set their offset before the
 * first placement. After that, Update follows the anchor every frame while the container is
 * visible. OnHpUpdate drives all value changes: it calls the subclass hook OnFirstHit once per
 * damaged phase, restarts the bar animation on each change, and invokes the owner's destroy
 * callback when health runs out or the anchor disappears.
 */
using Debug = UnityEngine.Debug;

using UnityEngine;
using System;
using TMPro;
using UnityEngine.UI;
using BELNEZA.Keystone;
using Hail;

namespace Hail.UI
{
	public abstract class HealthBarBaseController : MonoBehaviour
	{
		public float CurrentHP { get; private set; }
		public float CurrentShield { get; private set; }

		public enum BarMode
		{
			Default,
			Shield
		}

		public enum BarState
		{
			Undamaged,
			Damaged,
		}

		public enum BarType
		{
			Unit,
			Tower,
			King_Tower
		}

		[SerializeField] protected GameObject Container = null;
		[SerializeField] protected Animation StateAnimation = null;
		[SerializeField] protected Transform Bar = null;
		[SerializeField] protected Animation BarAnimation = null;
		[SerializeField] protected Image BarImage = null;
		[SerializeField] protected TextMeshProUGUI LevelText = null;
		[SerializeField] protected TextMeshProUGUI HealthAmountText = null;
		[SerializeField] protected TextMeshProUGUI LevelTextUndamaged = null;
		[SerializeField] protected GameObject ShieldGroup = null;
		[SerializeField] protected GameObject LevelGroup = null;
		/// <summary>
		/// Optional component on the anchor. When present, its lastPos replaces the anchor position
		/// plus _yOffset.
		/// </summary>
		TargetOverride targetOverrideOffset;

		protected HailActor _actor = null;
		/// <summary>
		/// Becomes Damaged on the first loss in the current phase (shield or health). It returns to
		/// Undamaged when a shield starts or breaks, so OnFirstHit fires once per phase.
		/// </summary>
		protected BarState _currentState = BarState.Undamaged;
		protected BarMode _currentMode = BarMode.Default;
		/// <summary>
		/// World-space height added above the anchor. Subclasses replace it in InternalInit.
		/// </summary>
		protected float _yOffset = 4;
		protected bool _playerOwner;

		Vector3 _prevTargetPosition = new Vector3();
		private Transform _targetTransform;  // The actual anchor for positioning this bar
		private float _maxHp;
		private float _maxShield;
		private Action _onDestroy = null;

		/// <summary>
		/// For example, an anchor at (2, 0, 5) with _yOffset 4 gives (2, 4, 5). Without an anchor,
		/// the bar targets the world origin.
		/// </summary>
		protected Vector3 OffsetPosition
		{
			get
			{
				if (_targetTransform != null)
				{
					if (targetOverrideOffset)
						return new Vector3(targetOverrideOffset.lastPos.x, targetOverrideOffset.lastPos.y, targetOverrideOffset.lastPos.z);
					else
						return new Vector3(_targetTransform.position.x, _targetTransform.position.y + _yOffset, _targetTransform.position.z);
				}
				else
				{
					return Vector3.zero;
				}
			}
		}

		RectTransform _rectTransform;
		/// <summary>
		/// Fetched once and then cached.
		/// </summary>
		RectTransform RectTransform
		{
			get
			{
				if (_rectTransform == null)
				{
					_rectTransform = GetComponent<RectTransform>();
				}
				return _rectTransform;
			}
		}

		private const string _barLocationObjectName = "HealthBarLocation";

		public void Init(HailActor actor, float maxHp, float maxShield, HailGame.PlayerTags owner, Action onDestroy = null)
		{
			// OnStart runs here, before _actor and _playerOwner are assigned below.
			_Init();

			_actor = actor;
			_playerOwner = (owner == HailGame.PlayerTags.PLAYER);
			// This must follow the owner assignment, because the override offset chosen inside
			// depends on _playerOwner.
			AssignTargetTransform();

			_maxHp = maxHp;
			CurrentHP = _maxHp;

			_maxShield = maxShield;
			CurrentShield = _maxShield;

			if (_maxShield > 0)
			{
				if (ShieldGroup != null)
				{
					ShieldGroup.SetActive(true);
				}

				if (LevelGroup != null)
				{
					LevelGroup.SetActive(false);
				}
			}

			// Assigned before the first OnHpUpdate so that a bar created with zero health can
			// still reach the destroy callback.
			_onDestroy = onDestroy;

			// CurrentHP and CurrentShield already equal these values, so this call draws the text
			// and a full bar without triggering OnHit or OnFirstHit.
			OnHpUpdate(CurrentShield, CurrentHP);

			int level = 1;
			if (actor.Agent != null)
			{
				level = (int)actor.Agent.Registers.Data.Level;
			}
			SetLevel(level);

			if (CurrentShield > 0)
			{
				_currentMode = BarMode.Shield;
				SetShielded();
			}
			else
			{
				_currentMode = BarMode.Default;
				SetTeam();
			}

			// Runs before positioning because subclasses set _yOffset here, and OffsetPosition
			// reads it.
			InternalInit();

			targetOverrideOffset = _targetTransform.GetComponent<TargetOverride>();

			// Set position
			Vector3 position = WindowsManager.SuperCamToUIRect(OffsetPosition);
			RectTransform.anchoredPosition = position;
		}

		private void AssignTargetTransform()
		{
			// Find the targeting transform by searching the actor for an anchor
			Transform[] componentsInChildren = _actor.GetComponentsInChildren<Transform>(true);
			// The search includes inactive children and the actor's own transform. The first name
			// containing the marker wins.
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				// Get the component in the children of the actor that is called HealthBarLocation and use that for the anchor position
				if (componentsInChildren[i].name.Contains(_barLocationObjectName))
				{
					// Attempt to get the position override for this health bar
					HealthBarOverridePosition healthBarOverridePosition = componentsInChildren[i].GetComponent<HealthBarOverridePosition>();
					if (healthBarOverridePosition != null)
					{
						// Adjust the initial local y-offset of the health bar anchor based on who owns this bar
						// Use the value that was set manually in the prefab
						float yOffsetOverride = _playerOwner ? healthBarOverridePosition.PlayerOffset : healthBarOverridePosition.EnemyOffset;
						// This sets the anchor's height and also overwrites its local x and z with
						// 0.
						componentsInChildren[i].transform.localPosition = new Vector3(0, yOffsetOverride, 0);
					}

					_targetTransform = componentsInChildren[i];
					break;
				}
			}

			// No anchor was found, default to the base of the actor's transform
			if (_targetTransform == null)
			{
				_targetTransform = _actor.transform;
			}

			if (_targetTransform == null) // No anchor AND no actor transform (actor model was destroyed) so just remove from canvas - hides the health bar
			{
				WindowsManager.RemoveFromCanvas(this.gameObject);
			}
		}

		public void SetTeam()
		{
			if (BarImage != null)
			{
				BarImage.color = _playerOwner ? global::UI.UIColorsHelper.PlayerColors.ImageColor : global::UI.UIColorsHelper.OpponentColors.ImageColor;
			}

			if (HealthAmountText != null)
			{
				HealthAmountText.color = _playerOwner ? global::UI.UIColorsHelper.PlayerColors.TextColor : global::UI.UIColorsHelper.OpponentColors.TextColor;
			}
		}

		public void SetShielded()
		{
			var shieldColors = global::UI.UIColorsHelper.GetShieldColors();
			if (BarImage != null)
			{
				BarImage.color = shieldColors.ImageColor;
			}

			if (HealthAmountText != null)
			{
				HealthAmountText.color = shieldColors.TextColor;
			}
		}

		private void SetLevel(int level)
		{
			if (LevelText != null)
			{
				LevelText.text = level.ToString();
			}

			if (LevelTextUndamaged != null)
			{
				LevelTextUndamaged.text = level.ToString();
			}
		}

		public virtual void InternalInit()
		{

		}

		public virtual void Reset()
		{

		}

		private void _Init()
		{
			OnStart();
		}

		private void Update()
		{
			// Nothing moves while the container is hidden. If the anchor is gone, OnHpUpdate(0, 0)
			// reaches the destroy callback, going through the shield branch's recursive call if a
			// shield was up.
			if (Container.activeSelf)
			{
				if (_targetTransform != null)
				{
					SetPosition(OffsetPosition);
				}
				else
				{
					//The unit was destroyed, close it.
					OnHpUpdate(0, 0);
				}
			}
		}

		public void RefreshPosition(bool hide = false)
		{
			SetPosition(OffsetPosition);
			UpdadeVisibility(hide);
		}

		/// <summary>
		/// Tower bars override this to keep undamaged player bars hidden.
		/// </summary>
		protected virtual void UpdadeVisibility(bool hide = false)
		{
			if (Container)
			{
				Container.SetActive(!hide);
			}
		}

		protected void SetPosition(Vector3 targerWorldPos)
		{
			// A hidden bar keeps its last screen position until it is shown again through
			// RefreshPosition.
			if (Container && Container.activeSelf)
			{
				Vector3 position = WindowsManager.SuperCamToUIRect(targerWorldPos);
				RectTransform.anchoredPosition = position;
			}
		}

		public void OnHpUpdate(float newShield, float newHealth)
		{
			//Set a shield bar
			if (CurrentShield == 0 && newShield > 0)
			{
				// A shield arriving on an unshielded bar switches it to shield mode and shield
				// colors.
				if (ShieldGroup != null)
				{
					ShieldGroup.SetActive(true);
				}

				if (LevelGroup != null)
				{
					LevelGroup.SetActive(false);
				}

				// An earlier maximum is kept, so a reapplied shield scales against the first one.
				// For example, with a max of 200, a new shield of 100 gives a half bar.
				if (_maxShield <= 0)
				{
					_maxShield = newShield;
				}

				CurrentShield = newShield;
				_currentState = BarState.Undamaged;
				_currentMode = BarMode.Shield;
				Reset();
				SetShielded();
			}

			// While a shield is up, only the shield is drawn, and CurrentHP is not updated from
			// newHealth.
			if (CurrentShield == 0)
			{
				// Returns before touching CurrentHP, which keeps the last drawn value.
				if (newHealth <= 0 || _targetTransform == null) //resources destroyed
				{
					if (this.gameObject != null)
					{
						DestroyBar();
					}
					return;
				}

				// OnFirstHit fires once, when health drops below max. Healing back to full does
				// not reset the state.
				if (newHealth < _maxHp)
				{
					if (_currentState != BarState.Damaged)
					{
						OnFirstHit();
						_currentState = BarState.Damaged;
					}
				}

				// Any change, including healing, restarts the bar animation.
				if (CurrentHP != newHealth)
				{
					OnHit();
				}

				if (HealthAmountText != null)
				{
					// The cast truncates, so 99.7 shows as 99.
					HealthAmountText.text = ((int)newHealth).ToString();
				}

				if (Bar != null)
				{
					// The scale is the health fraction: 250 out of 1000 gives 0.25.
					Bar.localScale = new Vector3(newHealth / _maxHp, 1, 1);
				}

				CurrentHP = newHealth;
			}
			else
			{
				//Update the shield bar
				if (newShield < _maxShield)
				{
					if (_currentState != BarState.Damaged)
					{
						OnFirstHit();
						_currentState = BarState.Damaged;
					}
				}

				if (CurrentShield != newShield)
				{
					OnHit();
				}

				if (HealthAmountText != null)
				{
					HealthAmountText.text = ((int)newShield).ToString();
				}

				if (Bar != null)
				{
					Bar.localScale = new Vector3(newShield / _maxShield, 1, 1);
				}

				CurrentShield = newShield;

				// Once the shield breaks, the recursive call takes the health branch because
				// CurrentShield is now 0, and it redraws the bar from newHealth. The team colors
				// and the level group then return.
				if (CurrentShield <= 0)
				{
					CurrentShield = 0;
					_currentState = BarState.Undamaged;
					OnHpUpdate(0, newHealth);
					SetTeam();
					Reset();

					if (ShieldGroup != null)
					{
						ShieldGroup.SetActive(false);
					}

					if (LevelGroup != null)
					{
						LevelGroup.SetActive(true);
					}
				}
			}
		}

		public void FinishAnimation()
		{
			// Stopping before Play makes the clip start over instead of continuing. Inactive
			// objects are skipped.
			if ((BarAnimation != null) && BarAnimation.gameObject.activeInHierarchy)
			{
				BarAnimation.Stop();
				BarAnimation.Play();
			}
		}


		protected void OnHit()
		{
			if ((BarAnimation != null) && BarAnimation.gameObject.activeInHierarchy)
			{
				BarAnimation.Stop();
				BarAnimation.Play();
			}
		}

		/// <summary>
		/// This only invokes the owner's callback; removing the bar is left to that callback.
		/// </summary>
		private void DestroyBar()
		{
			if (_onDestroy != null)
			{
				_onDestroy();
			}
		}

		protected abstract void OnStart();
		protected abstract void OnFirstHit();

		public static string GetHealthBarPrefabForType(BarType barType)
		{
			switch (barType)
			{
				case BarType.Unit:
					return "Hail/1.0_Battle/HealthBars/HealthBarUnit";
				case BarType.Tower:
					return "Hail/1.0_Battle/HealthBars/HealthBarTower";
				case BarType.King_Tower:
					return "Hail/1.0_Battle/HealthBars/HealthBarKingTower";
			}

			// Any value not listed above falls back to the unit bar.
			return "Hail/1.0_Battle/HealthBars/HealthBarUnit";
		}
	}
}
