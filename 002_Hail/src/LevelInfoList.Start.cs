/// <summary>
/// A level's music and how loud it plays.
/// </summary>
public partial class LevelInfo
{
	public string defaultMusic;
	public float musicVolume;
}
