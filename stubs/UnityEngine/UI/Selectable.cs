// Stand-in for the Unity engine's UnityEngine.UI controls (Selectable, Button, Toggle, ToggleGroup,
// InputField, Slider, Scrollbar, ScrollRect): their state and events, driven by Headless.Pointer.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
	{
		[SerializeField] private bool m_Interactable = true;
		public Graphic targetGraphic;

		public bool interactable
		{
			get { return m_Interactable; }
			set { m_Interactable = value; }
		}

		/// <summary>Interactable, and no CanvasGroup above it (up to one ignoring its parents) forbids it.</summary>
		public virtual bool IsInteractable()
		{
			if (!m_Interactable) return false;
			for (Transform t = transform; t != null; t = t.parent)
			{
				foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
				{
					if (!g.enabled) continue;
					if (!g.interactable) return false;
					if (g.ignoreParentGroups) return true;
				}
			}
			return true;
		}

		public virtual void OnPointerDown(PointerEventData eventData) { }
		public virtual void OnPointerUp(PointerEventData eventData) { }
		public virtual void OnPointerEnter(PointerEventData eventData) { }
		public virtual void OnPointerExit(PointerEventData eventData) { }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get { return m_OnClick; }
			set { m_OnClick = value; }
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
			m_OnClick.Invoke();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		[SerializeField] private ToggleGroup m_Group;
		[SerializeField] private bool m_IsOn;
		public Graphic graphic;
		public ToggleEvent onValueChanged = new ToggleEvent();

		public ToggleGroup group
		{
			get { return m_Group; }
			set
			{
				if (m_Group != null) m_Group.UnregisterToggle(this);
				m_Group = value;
				if (m_Group != null && IsActive()) m_Group.RegisterToggle(this);
			}
		}

		/// <summary>Turning on tells the group, which turns the others off; the last one on in a group
		/// that may not be empty stays on.</summary>
		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value) return;
				if (!value && m_Group != null && IsActive() && !m_Group.allowSwitchOff && !m_Group.AnyOtherOn(this)) return;
				m_IsOn = value;
				if (m_IsOn && m_Group != null && IsActive()) m_Group.NotifyToggleOn(this);
				onValueChanged.Invoke(m_IsOn);
			}
		}

		protected override void OnEnable()
		{
			if (m_Group != null) m_Group.RegisterToggle(this);
		}

		protected override void OnDisable()
		{
			if (m_Group != null) m_Group.UnregisterToggle(this);
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
			isOn = !isOn;
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		[NonSerialized] private readonly List<Toggle> _toggles = new List<Toggle>();
		public bool allowSwitchOff;

		public void NotifyToggleOn(Toggle toggle)
		{
			foreach (Toggle other in _toggles.ToArray())
			{
				if (other != toggle) other.isOn = false;
			}
		}

		internal void RegisterToggle(Toggle toggle)
		{
			if (!_toggles.Contains(toggle)) _toggles.Add(toggle);
		}

		internal void UnregisterToggle(Toggle toggle)
		{
			_toggles.Remove(toggle);
		}

		internal bool AnyOtherOn(Toggle toggle)
		{
			return _toggles.Exists(t => t != toggle && t.isOn);
		}
	}

	public class InputField : Selectable
	{
		[Serializable]
		public class SubmitEvent : UnityEvent<string> { }

		[Serializable]
		public class OnChangeEvent : UnityEvent<string> { }

		[SerializeField] private string m_Text = string.Empty;
		public int characterLimit;
		public Text textComponent;
		public SubmitEvent onEndEdit = new SubmitEvent();
		public OnChangeEvent onValueChanged = new OnChangeEvent();

		public bool wasCanceled { get; private set; }
		public bool isFocused { get; private set; }

		/// <summary>Cut to the character limit; a change shows in the label and raises onValueChanged.</summary>
		public string text
		{
			get { return m_Text; }
			set
			{
				string v = value ?? string.Empty;
				if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
				if (v == m_Text) return;
				m_Text = v;
				if (textComponent != null) textComponent.text = v;
				onValueChanged.Invoke(v);
			}
		}

		public void ActivateInputField()
		{
			isFocused = true;
			wasCanceled = false;
		}

		/// <summary>Typing ends: the field loses focus and onEndEdit gets the text.</summary>
		internal void EndEdit()
		{
			isFocused = false;
			onEndEdit.Invoke(m_Text);
		}
	}

	public class Slider : Selectable
	{
	}

	public class Scrollbar : Selectable
	{
	}

	/// <summary>Scrolls its content inside the viewport; the normalized positions are worked out
	/// from the two rects, and a move of the content raises onValueChanged in LateUpdate.</summary>
	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2> { }

		public RectTransform content;
		public RectTransform viewport;
		public bool horizontal = true;
		public bool vertical = true;
		public bool inertia = true;
		public ScrollRectEvent onValueChanged = new ScrollRectEvent();
		[NonSerialized] private Vector2 _prevPosition;

		public Vector2 velocity { get; set; }

		private RectTransform View
		{
			get { return viewport != null ? viewport : (RectTransform)transform; }
		}

		public Vector2 normalizedPosition
		{
			get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
			set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); }
		}

		public float horizontalNormalizedPosition
		{
			get { return GetNormalized(0); }
			set { SetNormalized(value, 0); }
		}

		public float verticalNormalizedPosition
		{
			get { return GetNormalized(1); }
			set { SetNormalized(value, 1); }
		}

		private float ContentMin(int axis)
		{
			return content.localPosition[axis] + content.rect.min[axis] * content.localScale[axis];
		}

		private float GetNormalized(int axis)
		{
			if (content == null) return 0f;
			float viewMin = View.rect.min[axis];
			float hidden = content.rect.size[axis] * content.localScale[axis] - View.rect.size[axis];
			if (hidden <= 0f) return viewMin > ContentMin(axis) ? 1f : 0f;
			return (viewMin - ContentMin(axis)) / hidden;
		}

		private void SetNormalized(float value, int axis)
		{
			if (content == null) return;
			float hidden = content.rect.size[axis] * content.localScale[axis] - View.rect.size[axis];
			float wantedMin = View.rect.min[axis] - value * hidden;
			Vector3 p = content.localPosition;
			p[axis] += wantedMin - ContentMin(axis);
			content.localPosition = p;
		}

		public void StopMovement()
		{
			velocity = Vector2.zero;
		}

		protected virtual void LateUpdate()
		{
			if (content == null || content.anchoredPosition == _prevPosition) return;
			_prevPosition = content.anchoredPosition;
			onValueChanged.Invoke(normalizedPosition);
		}

		public virtual void OnBeginDrag(PointerEventData eventData) { }
		public virtual void OnDrag(PointerEventData eventData) { }
		public virtual void OnEndDrag(PointerEventData eventData) { }
	}
}
