/// <summary>What a Move needs from the battle: when its projectile lands (tick) and whose it is.</summary>
public class FXHailCustomInfo
{
	public int ProjectileTime;
	public int TeamId;
}
