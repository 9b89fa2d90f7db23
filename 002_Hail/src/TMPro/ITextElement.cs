/*
 * A text element with a shared Material, a canvas rebuild hook and an instance id.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public interface ITextElement
	{
		// Properties
		Material sharedMaterial { get; }

		// Methods
		void Rebuild(CanvasUpdate update);
		int GetInstanceID();
	}
}
