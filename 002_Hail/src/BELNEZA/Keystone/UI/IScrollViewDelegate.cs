/*
 * Supplies a scroll view's cell count, the cell path for each index, and cell filling.
 */
namespace BELNEZA.Keystone.UI
{
	public interface IScrollViewDelegate
	{
		// Methods
		int CellCount();
		string GetCellPath(int index);
		void SetCell(int index, ScrollViewCell cell);
	}
}
