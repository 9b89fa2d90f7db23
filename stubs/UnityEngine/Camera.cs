// Stand-in for the Unity engine's Camera: renders nothing, but maps points between the world, the
// screen and the viewport as a perspective camera does.
namespace UnityEngine
{
	public partial class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public RenderTexture targetTexture;

		public float aspect
		{
			get { return (float)Screen.width / Screen.height; }
		}

		/// <summary>Half the view's height at the given distance in front of the camera.</summary>
		private float HalfHeight(float distance)
		{
			return Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * distance;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float half = HalfHeight(local.z);
			float vx = half == 0f ? 0.5f : local.x / (half * aspect) * 0.5f + 0.5f;
			float vy = half == 0f ? 0.5f : local.y / half * 0.5f + 0.5f;
			return new Vector3(vx * Screen.width, vy * Screen.height, local.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float half = HalfHeight(position.z);
			Vector3 local = new Vector3((position.x / Screen.width - 0.5f) * 2f * half * aspect,
				(position.y / Screen.height - 0.5f) * 2f * half, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
		}
	}
}
