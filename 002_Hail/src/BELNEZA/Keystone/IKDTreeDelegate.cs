/*
 * Lets a KD tree over items of type T ask its owner for axis compare keys, node filters,
 * tie-breaks, outer bounds and distances.
 */
namespace BELNEZA.Keystone
{
	public interface IKDTreeDelegate<T>
	{
		// Operators
		int KDTreeGetCompareValue(T target, int compareIndex);
		/// <summary>
		/// Returns long, which can hold the square of any int compare value without overflow.
		/// </summary>
		long KDTreeGetCompareValueSq(T target, int compareIndex);

		bool KDTreeIsValidNode(T source, T target);
		bool KDTreeChooseEquivalent(T source, T target1, T target2);
		KDTreeBoundingBox KDTreeGetMaxBoundingBox();
		bool KDTreeIsSameItem(T itemA, T itemB);
		int KDTreeGetDistance(T source, T target);
		int KDTreeGetDistance(int aX, int aY, int bX, int bY);
		long KDTreeGetDistanceSq(T source, T target);
		long KDTreeGetDistanceSq(int aX, int aY, int bX, int bY);
		void KDTreeLogClosest(T source, T target, int distance, string info);
	}
}
