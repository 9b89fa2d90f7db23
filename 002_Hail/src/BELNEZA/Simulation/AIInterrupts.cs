namespace BELNEZA.Simulation
{
	/// <summary>
	/// Interrupt lengths in ticks that commands queue with AIRegisters.AddInterrupt.
	/// </summary>
	public enum AIInterrupts
	{
		DEATH = 1
	}
}
