namespace BELNEZA
{
	/// <summary>
	/// The build's changelist for the files under BELNEZA; the same build as the global BuildInfo.
	/// </summary>
	public static class BuildInfo
	{
		public const int CL = global::BuildInfo.CL;
	}
}
