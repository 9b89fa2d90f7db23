/*
 * Models the player's inventory as separate lists of gems, recipes, potions and tokens, and
 * answers queries across them. GetItemsOfType scans the three item lists, skips entries whose ID
 * has no catalog consumable, and keeps those of the requested type. GetItemQuantity matches by ID
 * across the same three lists, and GetToken searches the token list on its own.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

using BELNEZA.Client.Gamedata;

namespace BELNEZA.Client.Model
{
	public class Inventory
	{
		[JsonProperty( "id" )]
		public string ID;
		[JsonProperty( "gems" )]
		public List<InventoryItem> Gems;
		[JsonProperty( "recipes" )]
		public List<InventoryItem> Recipes;
		[JsonProperty( "potions" )]
		public List<InventoryItem> Potions;
		[JsonProperty( "tokens" )]
		public List<InventoryToken> Tokens;
		
		/// <summary>
		/// Results keep list order: gems first, then recipes, then potions. Each entry costs one
		/// catalog lookup in IsItemValid and another for its type.
		/// </summary>
		public List<InventoryItem> GetItemsOfType( Consumables.Types type )
		{
			List<InventoryItem> items = new List<InventoryItem>();
			for( int i = 0; i < Gems.Count; i++ ) 
			{
				if ( !IsItemValid(Gems[i]) ) {
					continue;
				}
				
				if( Gems[i].GetConsumable().ConsumableType() == type ) items.Add( Gems[i] );
			}

			for( int i = 0; i < Recipes.Count; i++ ) 
			{
				if ( !IsItemValid(Recipes[i]) ) {
					continue;
				}
				
				if( Recipes[i].GetConsumable().ConsumableType() == type ) items.Add( Recipes[i] );
			}

			for( int i = 0; i < Potions.Count; i++ ) 
			{
				if ( !IsItemValid(Potions[i]) ) {
					continue;
				}
				
				if( Potions[i].GetConsumable().ConsumableType() == type ) items.Add( Potions[i] );
			}

			return items;
		}

		public int GetItemQuantity( string itemId )
		{
			// The first match wins, so an ID present in several lists reports the gems entry's
			// quantity; an ID found in none of them yields 0.
			foreach( InventoryItem item in Gems ) 
			{
				if( item.ID == itemId ) return item.Quantity;
			}

			foreach( InventoryItem item in Recipes ) 
			{
				if( item.ID == itemId ) return item.Quantity;
			}

			foreach( InventoryItem item in Potions ) 
			{
				if( item.ID == itemId ) return item.Quantity;
			}

			return 0;
		}

		public InventoryToken GetToken( string tokenId )
		{
			// When tokens are absent from the JSON the list is null, and this returns null just as
			// it does for an unknown id.
			if( Tokens == null ) return null;

			for( int i = 0; i < Tokens.Count; i++ )
			{
				if( Tokens[ i ].Id.Equals( tokenId ) ) return Tokens[ i ];
			}

			return null;
		}
		
		private bool IsItemValid( InventoryItem item )
		{
			if( item.GetConsumable() == null )
			{
				return false;
			}

			return true;
		}

	}
}
