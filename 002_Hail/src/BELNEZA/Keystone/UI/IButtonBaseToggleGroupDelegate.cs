/*
 * Lets a toggle group approve a button selection by index, then report that selection.
 */
namespace BELNEZA.Keystone.UI
{
	public interface IButtonBaseToggleGroupDelegate
	{
		// Methods
		bool ValidateSelection(int index, ButtonBaseController button);
		void OnButtonSelected(int index, ButtonBaseController button);
	}
}
