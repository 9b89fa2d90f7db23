/*
 * An inventory entry pairs a catalog ID with a quantity and resolves it to a consumable on demand;
 * a token records its expiry, a reference ID and a usage count.
 */
using Newtonsoft.Json;

using BELNEZA.Client.Gamedata;

namespace BELNEZA.Client.Model
{
	public class InventoryItem
	{
		
		[JsonProperty( "id" )]
		public string ID;
		[JsonProperty( "qty" )]
		public int Quantity;

		public IConsumable GetConsumable()
		{
			return Consumables.FindItemByKey( ID );
		}
	}

	public class InventoryToken
	{
		[JsonProperty( "id" )]
		public string Id;
		[JsonProperty( "e_at" )]
		public int ExpiresAt;
		[JsonProperty( "ref_id" )]
		public string ReferenceId;
		[JsonProperty( "used_count" )]
		public int TotalUsedCount;
	}
}
