namespace BELNEZA.Keystone.UI
{
	public partial class ButtonBaseController
	{
		/// <summary>
		/// Sets the style of the button's label through its material presets, when it has them.
		/// </summary>
		public void SetTextMaterial(MaterialPresetAnimation.MaterialStyles style)
		{
			MaterialPresetAnimation presets = GetComponentInChildren<MaterialPresetAnimation>();
			if (presets != null)
			{
				presets.SetTextMaterial(style);
			}
		}
	}
}
