/*
 * Three screen aspect ratios, with 16:9 first as the implicit 0 value.
 */
namespace BELNEZA.Keystone.UI
{
	public enum ScreenRatio
	{
		RATIO_16_9,
		RATIO_4_3,
		RATIO_3_2
	}
}
