/*
 * An item's integer x and y position and string id, used for KD tree placement.
 */
namespace BELNEZA.Keystone
{
	public interface IKDTreeItem<T>
	{
		// Properties
		int KDPosX { get; }
		int KDPosY { get; }
		string KDID { get; }
	}
}
