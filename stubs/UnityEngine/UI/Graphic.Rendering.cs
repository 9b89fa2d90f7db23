// Stand-in for the Unity engine's CanvasRenderer, the part of a UI graphic that draws it: it keeps
// the material and texture set on it; nothing is drawn.
namespace UnityEngine
{
	public sealed class CanvasRenderer : Component
	{
		public Material material { get; private set; }
		public Texture texture { get; private set; }

		public void SetMaterial(Material material, Texture texture)
		{
			this.material = material;
			this.texture = texture;
		}
	}
}

namespace UnityEngine.UI
{
	public abstract partial class Graphic
	{
		public CanvasRenderer canvasRenderer
		{
			get
			{
				CanvasRenderer c = GetComponent<CanvasRenderer>();
				return c != null ? c : gameObject.AddComponent<CanvasRenderer>();
			}
		}
	}
}
