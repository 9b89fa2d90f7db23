/*
 * Recycles tree nodes through a stack: GetNode pops and reassigns a released node when one exists
 * and allocates only when the stack is empty.
 */
using System.Collections.Generic;

namespace BELNEZA.Keystone
{
	public class KDTreeNodePool<T>
	{
		private Stack<KDTreeNode<T>> _nodeStack = new Stack<KDTreeNode<T>>();

		public KDTreeNodePool()
		{
		}

		public KDTreeNode<T> GetNode(T item)
		{
			if (_nodeStack.Count > 0)
			{
				KDTreeNode<T> node = _nodeStack.Pop();
				node.SetItem(item);

				return node;
			}
			else
			{
				return new KDTreeNode<T>(item);
			}
		}

		public void ReleaseNode(KDTreeNode<T> node)
		{
			_nodeStack.Push(node);
		}
	}
}
