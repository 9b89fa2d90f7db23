/*
 * A handler delegate taking a sender and change arguments, plus the collection-changed event that
 * uses it.
 */
namespace PlatformSupport.Collections.Specialized
{
	public delegate void NotifyCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e);

	public interface INotifyCollectionChanged
	{
		// Events
		event NotifyCollectionChangedEventHandler CollectionChanged;
	}
}
