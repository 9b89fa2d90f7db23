namespace Hail.UI
{
	/// <summary>
	/// The loading views LoadingLayerController opens, one at a time per type; each type has its
	/// own prefab under "Hail/Loading/".
	/// </summary>
	public enum LoadingViewType
	{
		SERVER,
		INVISIBLE,
		UI,
		GENERIC,
		DIMMER,
		IAP,
		DESYNC,
		BLOCKING_THROBBER,
		NO_CONNECTION,
		FTE,
		SLOW_CONNECTION_1,
		SLOW_CONNECTION_2
	}
}
