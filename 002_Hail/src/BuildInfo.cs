/// <summary>
/// The build: its changelist (also the asset bundles' cache version), its number, and the
/// version of the battle simulation that the server pairs players by.
/// </summary>
public static class BuildInfo
{
	public const int CL = 1;
	public const int Number = 1;
	public const int SimVersion = 1;
}
