namespace BELNEZA.Simulation
{
	/// <summary>
	/// What a test command leaves in AIRegisters.Result; the GOTO_Z / JMPZ jumps take FALSE as zero.
	/// </summary>
	public enum AIResult
	{
		AIRESULT_FALSE = 0,
		AIRESULT_TRUE = 1
	}
}
