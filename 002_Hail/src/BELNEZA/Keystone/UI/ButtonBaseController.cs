using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace BELNEZA.Keystone.UI
{
	/// <summary>
	/// The game's button. Its state only picks which state view shows; whether a click reaches
	/// onClick is Interactable alone, so a DISABLED button can still answer a click.
	/// </summary>
	public partial class ButtonBaseController : UIMonoBehaviour, IPointerClickHandler
	{
		[Serializable]
		public class StateView
		{
			public ButtonState State;
			public GameObject View;
		}

		public UnityEvent onClick = new UnityEvent();

		[SerializeField] private TextMeshProUGUI _Text;
		[SerializeField] private List<StateView> _StateViews = new List<StateView>();
		[SerializeField] private bool _Interactable = true;

		private ButtonState _state = ButtonState.ACTIVE;

		public ButtonState state
		{
			get { return _state; }
		}

		public bool Interactable
		{
			get { return _Interactable; }
			set { _Interactable = value; }
		}

		/// <summary>
		/// Shows the views of the new state and hides the others; the same state again changes
		/// nothing unless forced.
		/// </summary>
		public void SetState(ButtonState s, bool force = false)
		{
			if (s == _state && !force)
			{
				return;
			}

			_state = s;
			for (int i = 0; i < _StateViews.Count; i++)
			{
				if (_StateViews[i].View != null)
				{
					_StateViews[i].View.SetActive(_StateViews[i].State == s);
				}
			}
		}

		public void SetText(string text)
		{
			_Text.text = text;
		}

		/// <summary>
		/// Press and exit are for subclasses to extend; the base keeps no press state.
		/// </summary>
		public void OnPointerDown(PointerEventData eventData)
		{
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (_Interactable && isActiveAndEnabled)
			{
				onClick.Invoke();
			}
		}

		public void OnPointerExit(PointerEventData eventData)
		{
		}
	}
}
