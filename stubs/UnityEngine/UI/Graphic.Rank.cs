// Stand-in for the Unity engine's Graphic: marking the material for a rebuild, which draws nothing here.
namespace UnityEngine.UI
{
	public abstract partial class Graphic
	{
		public virtual void SetMaterialDirty()
		{
		}
	}
}
