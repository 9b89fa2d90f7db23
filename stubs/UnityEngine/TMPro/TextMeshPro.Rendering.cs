// Stand-in for TextMesh Pro's text components, their material: kept; nothing is drawn.
namespace TMPro
{
	public abstract partial class TMP_Text
	{
		public UnityEngine.Material fontSharedMaterial;
	}
}
