/*
 * Sizes, colors and animates a unit's health bar on top of the base health bar controller.
 * InternalInit tints the frame images with the owner's secondary color, turns the unit's gamedata
 * bar size into a width multiplier and sets the container width, and hides the container for the
 * player's own units. OnStart plays the intro and queues the undamaged state through Reset.
 * OnFirstHit reveals a hidden player bar, plays the transition and queues the damaged state after
 * it.
 */
using System;
using UnityEngine;
using Hail.UI.Common;
using UnityEngine.UI;
using BELNEZA.Keystone.Utilities;
using BELNEZA.Keystone;

namespace Hail.UI
{
	public class HealthBarUnitController : HealthBarBaseController
    {
    	#region Fields
		[SerializeField] private Image[] _FrameImages;
    	[SerializeField] private float YOffset = 1.0f;
    	
    	[SerializeField] private HealthBarSizes _BarSizes;
    	/// <summary>
    	/// Base container width. The final width is this times the size multiplier, e.g. Medium
    	/// gives 34.16 * 0.85 ≈ 29.04.
    	/// </summary>
    	private const float NOMINAL_BAR_SIZE = 34.16f;
    	#region Inner Classes
    	[Serializable]
    	public class HealthBarSizes
    	{
    		public float SmallWidth = 0.7f;
    		public float MediumWidth = 0.85f;
    		public float LargeWidth = 1.0f;
    	}
    	public enum SizeType
    	{
			Small,
			Medium,
			Large,
		}
    	#endregion
    	#endregion
    
    	#region Animation States
    	protected const string ANIM_STATE_INTRO = "HealthBarUnit_Intro";
    	protected const string ANIM_STATE_UNDAMAGED = "HealthBarUnit_Undamaged";
    	protected const string ANIM_STATE_TRANSITION = "HealthBarUnit_Transition";
    	protected const string ANIM_STATE_DAMAGED = "HealthBarUnit_Damaged";
    	#endregion
    
    	#region HealthBarBaseController
    
    	public override void InternalInit()
    	{
    		base.InternalInit();
    		if (_FrameImages != null)
    		{
    			for (int i = 0; i < _FrameImages.Length; i++)
    			{
    				if (_FrameImages[i] != null)
    				{
    					// Uses _playerOwner as it stands after base.InternalInit to choose between
    					// the player and opponent palettes.
    					_FrameImages[i].color = _playerOwner ? global::UI.UIColorsHelper.PlayerColors.SecondaryColor : global::UI.UIColorsHelper.OpponentColors.SecondaryColor;
    				}
    			}
    		}
    		if (Container != null)
    		{
    			float barWidthMultiplyer = GetBarWidthMultiplyer(GetWidthType());
    			// Copies the inspector offset into the inherited _yOffset field.
    			_yOffset = YOffset;
    			RectTransform contRect = Container.GetComponent<RectTransform>();
    			Vector2 contSizeDelta = contRect.sizeDelta;
    			// Only the x of sizeDelta changes, so the prefab's height is kept.
    			contSizeDelta.x = NOMINAL_BAR_SIZE * barWidthMultiplyer;
    			contRect.sizeDelta = contSizeDelta;
    			
    			if (_playerOwner)
    			{
    				// Player-owned bars start hidden and are shown again only by OnFirstHit.
    				Container.SetActive(false);
    			}
    		}
    	}
    
    	public override void Reset()
    	{
    		// The container must be active in the hierarchy, so a hidden player bar is not put
    		// into the undamaged state here.
    		if (StateAnimation != null && Container != null && Container.activeInHierarchy)
    		{
    			// Queued rather than played, so a clip that is already running, such as the intro
    			// from OnStart, finishes first.
    			StateAnimation.PlayQueued(ANIM_STATE_UNDAMAGED);
    			_currentState = BarState.Undamaged;
    		}
    	}
    
    	protected override void OnStart()
    	{
    		if (StateAnimation != null && Container != null && Container.activeInHierarchy)
    		{
    			StateAnimation.Play(ANIM_STATE_INTRO);
    			Reset();
    		}
    	}
    
    	protected override void OnFirstHit()
    	{
    		if (Container != null && _playerOwner)
    		{
    			Container.SetActive(true);
    		}
    		
    		if (StateAnimation != null)
    		{
    			// Play stops whatever is running, and the damaged state is queued to start once
    			// the transition ends.
    			StateAnimation.Play(ANIM_STATE_TRANSITION);
    			StateAnimation.PlayQueued(ANIM_STATE_DAMAGED);
    		}
    	}
    	#endregion
    
    	#region Implementation
    	
    	/// <summary>
    	/// Returns 1.0 when no sizes are assigned.
    	/// </summary>
    	private float GetBarWidthMultiplyer(SizeType sizeType)
    	{
    		float barMultiplyer = 1.0f;
    		if (_BarSizes == null)
    		{
    			return barMultiplyer;
    		}
    		switch(sizeType)
    		{
    			case SizeType.Small:
    				barMultiplyer = _BarSizes.SmallWidth;
    				break;
    			case SizeType.Medium:
    				barMultiplyer = _BarSizes.MediumWidth;
    				break;
    			case SizeType.Large:
    				barMultiplyer = _BarSizes.LargeWidth;
    				break;
    		}
    		return barMultiplyer;
    	}
    	
    	public SizeType GetWidthType()
    	{
    		// Looks up the unit's gamedata by its agent's DataID. A HealthBarSize of 1, 2 or 3
    		// maps to Small, Medium or Large, and any other value falls back to Medium.
    		UnitModel unitModel = BELNEZA.Client.GamedataManager.Instance.Gamedata.Units.GetUnitModelByID(_actor.Agent.DataID);
    		switch (unitModel.HealthBarSize)
    		{
    			case 1:
    				return SizeType.Small;
    			case 2:
    				return SizeType.Medium;
    			case 3:
    				return SizeType.Large;
    		}
    		return SizeType.Medium;
    	}
    	
    	#endregion
    	
    }
}
