/*
 * Binary tree node holding one item; Clear returns the whole subtree to a node pool, wiping each
 * item and detaching children so reused nodes come back empty.
 */
namespace BELNEZA.Keystone
{
	public class KDTreeNode<T>
	{
		public T Item;

		public KDTreeNode<T> LeftChild;
		public KDTreeNode<T> RightChild;

		public KDTreeNode(T item)
		{
			this.Item = item;
		}

		public void SetItem(T item)
		{
			this.Item = item;
		}

		public void Clear(KDTreeNodePool<T> nodePool)
		{
			nodePool.ReleaseNode(this);

			Item = default(T);
			
			if (LeftChild != null)
			{
				LeftChild.Clear(nodePool);
				LeftChild = null;
			}
			
			if (RightChild != null)
			{
				RightChild.Clear(nodePool);
				RightChild = null;
			}
		}
	}
}
