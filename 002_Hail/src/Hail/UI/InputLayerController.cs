/*
 * Passes pointer down and up events and drag begin, drag and end events from Unity's event system
 * to every registered listener, in the order they were added. Listeners are kept in a plain list.
 * Adding the same listener twice makes it receive each event twice, and RemoveListener removes
 * only one of those entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Hail.UI
{
	public class InputLayerController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		#region Interfaces
		public interface IInputLayerListener
		{
			void OnPointerDown(PointerEventData eventData);

			void OnPointerUp(PointerEventData eventData);

			void OnBeginDrag(PointerEventData eventData);

			void OnDrag(PointerEventData eventData);

			void OnEndDrag(PointerEventData eventData);
		}
		#endregion

		#region Fields
		private List<IInputLayerListener> _inputListeners = new List<IInputLayerListener>();
		#endregion

		#region Public
		public void AddListener(IInputLayerListener inputListener)
		{
			// There is no duplicate check, so a repeated add means repeated calls.
			_inputListeners.Add(inputListener);
		}

		public void RemoveListener(IInputLayerListener inputListener)
		{
			_inputListeners.Remove(inputListener);
		}
		#endregion

		#region Private
		private void Iterate(Action<IInputLayerListener> action)
		{
			// Count is read again on each step, so a listener added during a callback is called in
			// the same pass.
			for (int i = 0; i < _inputListeners.Count; i++)
			{
				if (action != null)
				{
					action(_inputListeners[i]);
				}
			}
		}
		#endregion

		#region IPointerDownHandler

		public void OnPointerDown(PointerEventData eventData)
		{
			Iterate(listener => { listener.OnPointerDown(eventData); });
		}
		#endregion

		#region IPointerUpHandler

		public void OnPointerUp(PointerEventData eventData)
		{
			Iterate(listener => { listener.OnPointerUp(eventData); });
		}
		#endregion

		#region IBeginDragHandler

		public void OnBeginDrag(PointerEventData eventData)
		{
			Iterate(listener => { listener.OnBeginDrag(eventData); });
		}
		#endregion

		#region IDragHandler

		public void OnDrag(PointerEventData eventData)
		{
			Iterate(listener => { listener.OnDrag(eventData); });
		}
		#endregion

		#region IEndDragHandler

		public void OnEndDrag(PointerEventData eventData)
		{
			Iterate(listener => { listener.OnEndDrag(eventData); });
		}
		#endregion
	}
}
