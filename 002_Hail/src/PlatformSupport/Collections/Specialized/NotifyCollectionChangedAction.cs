/*
 * Five kinds of collection change, with Add at 0 and Reset at 4.
 */
namespace PlatformSupport.Collections.Specialized
{
	public enum NotifyCollectionChangedAction
	{
		Add,
		Remove,
		Replace,
		Move,
		Reset
	}
}
