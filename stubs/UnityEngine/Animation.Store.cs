// Stand-in for the Unity engine's Animation: whether it plays its default clip on start (kept, not acted on).
namespace UnityEngine
{
	public partial class Animation
	{
		public bool playAutomatically { get; set; }
	}
}
