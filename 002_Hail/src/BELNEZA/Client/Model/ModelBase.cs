namespace BELNEZA.Client.Model
{
	/// <summary>
	/// Item kinds by their index in the "currency" sprite sheet that texts show them with.
	/// </summary>
	public class ModelBase
	{
		public enum ItemTypes
		{
			SoftCurrency = 0,
			CardPack = 15
		}
	}
}
