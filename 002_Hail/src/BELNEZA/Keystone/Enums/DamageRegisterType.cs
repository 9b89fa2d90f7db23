namespace BELNEZA.Keystone.Enums
{
	/// <summary>
	/// Which damage a REG_DAMAGE command registers. The value is the program state whose damage
	/// set AIConfig_Damage reads: 1 on spawn, 2 the regular hit while acting, 3 on death.
	/// </summary>
	public enum DamageRegisterType
	{
		SPAWN_DAMAGE = 1,
		DAMAGE = 2,
		DEATH_DAMAGE = 3
	}
}
