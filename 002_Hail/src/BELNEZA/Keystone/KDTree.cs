/*
 * Builds a two-dimensional k-d tree over caller items and answers nearest-item and within-range
 * queries, with all comparisons and distances supplied by an IKDTreeDelegate. BuildTree splits
 * each list around a chosen pivot item, stepping the compare index with depth, and takes nodes
 * from a per-tree node pool that ClearTree refills. Partition scratch lists live in static pools
 * indexed by recursion step and shared by every tree of the same T, so builds must not overlap.
 * Queries walk the tree with narrowing boxes from the static KDTreeBoundingBox pool and skip
 * subtrees whose box lies beyond the current limit.
 */
using System;
using System.Collections.Generic;

namespace BELNEZA.Keystone
{
	// Expects T to be a class, thus does not allow null items in the tree
	public class KDTree<T> where T : IKDTreeItem<T>
	{
		/// <summary>
		/// Scratch lists for FindMedian, one entry per recursion step; an entry is cleared only
		/// when its own step reuses it, so lists taken from entry p stay intact while entry p+1 is
		/// filled.
		/// </summary>
		private static List<ItemPoolInfo> KDTreeMedianItemPoolList = new List<ItemPoolInfo>(25);
		/// <summary>
		/// Scratch lists for BuildTreeInternal, one entry per tree depth; InitPool gives each pool
		/// 25 entries and both grow on demand.
		/// </summary>
		private static List<ItemPoolInfo> KDTreeItemPoolList = new List<ItemPoolInfo>(25);
		private static bool Initialized = false;

		public class ItemPoolInfo
		{
			public List<T> leftItems;
			public List<T> rightItems;

			public ItemPoolInfo()
			{
				leftItems = new List<T>(25);
				rightItems = new List<T>(25);
			}

			public void CleanUp()
			{
				leftItems.Clear();
				rightItems.Clear();
			}
		}

		private IKDTreeDelegate<T> _treeDelegate;
		private KDTreeNodePool<T> _nodePool;

		private KDTreeNode<T> _rootNode;

		/// <summary>
		/// Best candidate and its squared distance during a FindClosest walk; both are reset at the
		/// start of every search.
		/// </summary>
		private T _closestItem;
		private long _closestDistance;

		public KDTree(IKDTreeDelegate<T> treeDelegate)
		{
			this._treeDelegate = treeDelegate;
			this._nodePool = new KDTreeNodePool<T>();
		}

		public static void InitPool()
		{
			for(int i = 0; i < 25; i++)
			{
				ItemPoolInfo itemInfo = new ItemPoolInfo();
				KDTreeMedianItemPoolList.Add(itemInfo);
			}

			for(int i = 0; i < 25; i++)
			{
				ItemPoolInfo itemInfo = new ItemPoolInfo();
				KDTreeItemPoolList.Add(itemInfo);
			}


		}

		// NOTE: items must not contain null items

		public void BuildTree(List<T> items)
		{
			if (!Initialized)
			{
				InitPool();
				Initialized = true;
			}
			_rootNode = BuildTreeInternal(items, 0);
		}

		public void ClearTree()
		{
			if (_rootNode != null)
			{
				_rootNode.Clear(_nodePool);
			}
		}

		/// <summary>
		/// distance is both the search radius and, when a match is found, the delegate distance to
		/// it; if nothing qualifies, closestItem is default and distance is unchanged. Example:
		/// distance 10 sets the squared limit to 100, so only items below 100, or at exactly 100 if
		/// KDTreeChooseEquivalent accepts them, can win.
		/// </summary>
		public void FindClosest(T item, out T closestItem, ref int distance)
		{
			_closestItem = default(T);
			_closestDistance = (long)distance * (long)distance;

			// Rewinds the shared box pool; boxes handed out by earlier searches are reused from
			// here on.
			KDTreeBoundingBox.BeginSearch();

			KDTreeBoundingBox boundingBox = _treeDelegate.KDTreeGetMaxBoundingBox();

			FindClosestInternal(item, _rootNode, 0, boundingBox);

			closestItem = _closestItem;
			if (_closestItem != null)
			{
				distance = _treeDelegate.KDTreeGetDistance(item, _closestItem);
			}
		}

		/// <summary>
		/// Fills itemsInRange with each item whose squared delegate distance is at most range
		/// squared, leaving out any item KDTreeIsSameItem matches to the query.
		/// </summary>
		public void FindRange(T item, int range, List<T> itemsInRange)
		{
			KDTreeBoundingBox.BeginSearch();

			if (itemsInRange == null)
			{
				itemsInRange = new List<T>();
			}
			else
			{
				itemsInRange.Clear();
			}

			long rangeSq = (long)range * (long)range;

			KDTreeBoundingBox boundingBox = _treeDelegate.KDTreeGetMaxBoundingBox();

			FindRangeInternal(item, _rootNode, 0, boundingBox, rangeSq, itemsInRange);
		}

		private void FindRangeInternal(T item, KDTreeNode<T> node, int compareIndex, KDTreeBoundingBox box, long range, List<T> itemsInRange)
		{
			if (node == null)
			{
				return;
			}

			// check if the node's node is in the box
			long closestNodeDist = GetDistanceSq(item, box);
			// The box bounds every item in this subtree, so if even its nearest point is beyond
			// range, none of them can match.
			if (closestNodeDist > range)
			{
				return;
			}

			// check if the node is in range
			long nodeDistSq = GetDistanceSq(item, node.Item);
			if (nodeDistSq <= range && !_treeDelegate.KDTreeIsSameItem(item, node.Item))
			{
				// node is in range, add it to the list
				if (itemsInRange != null)
				{
					itemsInRange.Add(node.Item);
				}
			}

			// determine if line is below node
			int compareValue = _treeDelegate.KDTreeGetCompareValue(node.Item, compareIndex);

			FindRangeInternal(item, node.LeftChild, compareIndex + 1, box.GetBoxLessThan(compareIndex, compareValue), range, itemsInRange);
			FindRangeInternal(item, node.RightChild, compareIndex + 1, box.GetBoxGreaterThan(compareIndex, compareValue), range, itemsInRange);
		}

		private KDTreeNode<T> BuildTreeInternal(List<T> items, int compareIndex)
		{
			if (items == null || items.Count <= 0)
			{
				return null;
			}

			if (items.Count == 1)
			{
				return _nodePool.GetNode(items[0]);
			}

			T itemMedian = FindMedian(items, compareIndex, 0);

			if (compareIndex >= KDTreeItemPoolList.Count)
			{
				KDTreeItemPoolList.Add(new ItemPoolInfo());
			}
			// Each depth owns one entry, and the lists passed to depth d+1 belong to entry d,
			// which deeper calls never clear, so greaterItems survives building the left subtree.
			ItemPoolInfo itemInfo = KDTreeItemPoolList[compareIndex];
			itemInfo.CleanUp();
			List<T> lessItems = itemInfo.leftItems;
			List<T> greaterItems = itemInfo.rightItems;

			int medianValue = _treeDelegate.KDTreeGetCompareValue(itemMedian, compareIndex);

			for (int i = 0; i < items.Count; i++)
			{
				// Only the pivot item itself is skipped; other items with an equal value go right,
				// so the right subtree holds values greater than or equal to the pivot's.
				if (_treeDelegate.KDTreeIsSameItem(items[i], itemMedian))
				{
					continue;
				}

				int compareValue = _treeDelegate.KDTreeGetCompareValue(items[i], compareIndex);

				if (compareValue < medianValue)
				{
					lessItems.Add(items[i]);
				}
				else
				{
					greaterItems.Add(items[i]);
				}
			}

			KDTreeNode<T> medianNode = _nodePool.GetNode(itemMedian);
			medianNode.LeftChild = BuildTreeInternal(lessItems, compareIndex + 1);
			medianNode.RightChild = BuildTreeInternal(greaterItems, compareIndex + 1);


			return medianNode;
		}

		/// <summary>
		/// Partitions around the middle element and returns it once exactly median items are
		/// strictly smaller; otherwise it repeats on the larger side with the next pool entry. A
		/// one-item list always returns its item, since median is 0 and no items are smaller.
		/// </summary>
		private T FindMedian(List<T> items, int compareIndex, int poolIndex)
		{
			int median = items.Count / 2;

			if (poolIndex >= KDTreeMedianItemPoolList.Count)
			{
				KDTreeMedianItemPoolList.Add(new ItemPoolInfo());
			}
			ItemPoolInfo itemInfo = KDTreeMedianItemPoolList[poolIndex];
			itemInfo.CleanUp();
			List<T> lessItems = itemInfo.leftItems;
			List<T> greaterItems = itemInfo.rightItems;

			int medianValue = _treeDelegate.KDTreeGetCompareValue(items[median], compareIndex);

			for (int i = 0; i < items.Count; i++)
			{
				if (i == median)
				{
					continue;
				}

				int compareValue = _treeDelegate.KDTreeGetCompareValue(items[i], compareIndex);

				if (compareValue < medianValue)
				{
					lessItems.Add(items[i]);
				}
				else
				{
					greaterItems.Add(items[i]);
				}
			}

			// special case to deal with duplicates in the array
			if (lessItems.Count == median)
			{
				return items[median];
			}
			else if (lessItems.Count > greaterItems.Count)
			{
				return FindMedian(lessItems, compareIndex, poolIndex + 1);
			}
			else
			{
				return FindMedian(greaterItems, compareIndex, poolIndex + 1);
			}
		}

		private void FindClosestInternal(T item, KDTreeNode<T> node, int compareIndex, KDTreeBoundingBox box)
		{
			if (node == null)
			{
				return;
			}

			// check if the node's node is in the box
			long closestNodeDist = GetDistanceSq(item, box);
			if (closestNodeDist > _closestDistance)
			{
				return;
			}

			// check the item in the node
			if (_treeDelegate.KDTreeIsValidNode(item, node.Item))
			{
				long distanceSq = GetDistanceSq(item, node.Item);
				// Ties at equal squared distance are settled by the delegate's
				// KDTreeChooseEquivalent.
				if (distanceSq < _closestDistance || (distanceSq == _closestDistance && _treeDelegate.KDTreeChooseEquivalent(item, _closestItem, node.Item)))
				{
					_closestItem = node.Item;
					_closestDistance = distanceSq;
				}
			}


			// determine if line is below node
			int compareValue = _treeDelegate.KDTreeGetCompareValue(item, compareIndex);
			// Descending first into the side that holds the query tends to shrink _closestDistance
			// early, so more of the far side is pruned.
			int medianValue = _treeDelegate.KDTreeGetCompareValue(node.Item, compareIndex);
			// search first in the best fit child
			if (compareValue < medianValue)
			{
				// less than, check left first
				FindClosestInternal(item, node.LeftChild, compareIndex + 1, box.GetBoxLessThan(compareIndex, medianValue));
				FindClosestInternal(item, node.RightChild, compareIndex + 1, box.GetBoxGreaterThan(compareIndex, medianValue));
			}
			else
			{
				// greater than, check right first
				FindClosestInternal(item, node.RightChild, compareIndex + 1, box.GetBoxGreaterThan(compareIndex, medianValue));
				FindClosestInternal(item, node.LeftChild, compareIndex + 1, box.GetBoxLessThan(compareIndex, medianValue));
			}
		}

		/// <summary>
		/// Squared distance from the item to the nearest point of the box: zero inside, the squared
		/// gap on one axis when beside an edge, and the delegate's corner distance when diagonally
		/// outside. Example: box X 0..10, Y 0..10 and item (13, 5) give (13 - 10)^2 = 9.
		/// </summary>
		private long GetDistanceSq(T item, KDTreeBoundingBox boundingBox)
		{
			int itemX = item.KDPosX;
			int itemY = item.KDPosY;

			if (itemX < boundingBox.MinX)
			{
				if (itemY > boundingBox.MaxY)
				{
					return GetDistanceSq(itemX, itemY, boundingBox.MinX, boundingBox.MaxY);
				}
				else if (itemY < boundingBox.MinY)
				{
					return GetDistanceSq(itemX, itemY, boundingBox.MinX, boundingBox.MinY);
				}
				else
				{
					return ((boundingBox.MinX) - itemX) * ((boundingBox.MinX) - itemX);
				}
			}
			else if (itemX > boundingBox.MaxX)
			{
				if (itemY > boundingBox.MaxY)
				{
					return GetDistanceSq(itemX, itemY, boundingBox.MaxX, boundingBox.MaxY);
				}
				else if (itemY < boundingBox.MinY)
				{
					return GetDistanceSq(itemX, itemY, boundingBox.MaxX, boundingBox.MinY);
				}
				else
				{
					return (itemX - (boundingBox.MaxX)) * (itemX - (boundingBox.MaxX));
				}
			}
			else if (itemY > boundingBox.MaxY)
			{
				return (itemY - (boundingBox.MaxY)) * (itemY - (boundingBox.MaxY));
			}
			else if (itemY < boundingBox.MinY)
			{
				return ((boundingBox.MinY) - itemY) * ((boundingBox.MinY) - itemY);
			}
			else
			{
				return 0;
			}
		}

		private long GetDistanceSq(T itemA, T itemB)
		{
			return (long)_treeDelegate.KDTreeGetDistanceSq(itemA, itemB);
		}

		private long GetDistanceSq(int aX, int aY, int bX, int bY)
		{
			return (long)_treeDelegate.KDTreeGetDistanceSq(aX, aY, bX, bY);
		}
	}
}
