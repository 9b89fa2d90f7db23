// Stand-in for TextMesh Pro's rich text switch.
namespace TMPro
{
	public abstract partial class TMP_Text
	{
		public bool richText = true;
	}
}
