/// <summary>
/// Table of ProgramData records keyed by string, adding nothing to BaseGameData.
/// </summary>
public class ProgramWrapper : BELNEZA.Client.Gamedata.BaseGameData<ProgramData, string>
{
}
