/*
 * Two stages of a distance transform job: processing and completed.
 */
namespace TMPro
{
	public enum Compute_DistanceTransform_EventTypes
	{
		Processing,
		Completed
	}
}
