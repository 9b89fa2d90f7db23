// Stand-in for BestHTTP's PlatformSupport backport of System.Collections.Specialized: the event
// arguments of a collection change, which the game tree's INotifyCollectionChanged names.
namespace PlatformSupport.Collections.Specialized
{
	public class NotifyCollectionChangedEventArgs : System.EventArgs
	{
	}
}
