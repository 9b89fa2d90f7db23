// Stand-in for the Unity engine's Image override sprite (shown instead of the sprite while set).
namespace UnityEngine.UI
{
	public partial class Image
	{
		private Sprite _overrideSprite;

		public Sprite overrideSprite
		{
			get { return _overrideSprite != null ? _overrideSprite : sprite; }
			set { _overrideSprite = value; }
		}
	}
}
