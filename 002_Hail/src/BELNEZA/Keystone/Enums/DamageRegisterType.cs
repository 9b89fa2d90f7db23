namespace BELNEZA.Keystone.Enums
{
	/// <summary>
	/// Which damage a REG_DAMAGE command registers: the regular hit, on spawn or on death.
	/// </summary>
	public enum DamageRegisterType
	{
		DAMAGE,
		SPAWN_DAMAGE,
		DEATH_DAMAGE
	}
}
