using System.Collections.Generic;
using UnityEngine;

namespace BELNEZA.Keystone.UI
{
	/// <summary>
	/// Cells out of use, kept by the prefab path they were made from.
	/// </summary>
	public class ScrollViewCellPool
	{
		private readonly Dictionary<string, Stack<ScrollViewCell>> _cells = new Dictionary<string, Stack<ScrollViewCell>>();

		/// <summary>
		/// A pooled cell of that path, taken out of the pool, or null when there is none.
		/// </summary>
		public ScrollViewCell GetCell(string path)
		{
			Stack<ScrollViewCell> cells;
			while (path != null && _cells.TryGetValue(path, out cells) && cells.Count > 0)
			{
				ScrollViewCell cell = cells.Pop();
				if (cell != null)
				{
					return cell;
				}
			}

			return null;
		}

		public void ReleaseCell(string path, ScrollViewCell cell)
		{
			if (path == null || cell == null)
			{
				return;
			}

			Stack<ScrollViewCell> cells;
			if (!_cells.TryGetValue(path, out cells))
			{
				_cells[path] = cells = new Stack<ScrollViewCell>();
			}

			if (!cells.Contains(cell))
			{
				cells.Push(cell);
			}
		}

		/// <summary>
		/// Destroys the pooled cells; cells in use are left to their view.
		/// </summary>
		public void Destroy()
		{
			foreach (Stack<ScrollViewCell> cells in _cells.Values)
			{
				foreach (ScrollViewCell cell in cells)
				{
					if (cell != null)
					{
						Object.Destroy(cell.gameObject);
					}
				}
			}

			_cells.Clear();
		}
	}
}
