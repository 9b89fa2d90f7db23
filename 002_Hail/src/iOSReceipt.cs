/*
 * Receipt subtype whose fields map the JSON keys of an iOS purchase receipt.
 */
using UnityEngine;
using Newtonsoft.Json;

public class iOSReceipt : Receipt
{
	[JsonProperty ("original_transaction_id")]
	public long original_transaction_id;

	[JsonProperty ("original_purchase_date_pst")]
	public string original_purchase_date_pst = string.Empty;

	[JsonProperty ("original_purchase_date_ms")]
	public long original_purchase_date_ms;
			
	[JsonProperty ("transaction_id")]
	public long transaction_id;

	[JsonProperty ("quantity")]
	public int quantity;
	
	[JsonProperty ("product_id")]
	public string product_id = string.Empty;

	[JsonProperty ("purchase_date_ms")]
	public long purchase_date_ms;

	[JsonProperty ("purchase_date")]
	public string purchase_date = string.Empty;

	[JsonProperty ("original_purchase_date")]
	public string original_purchase_date = string.Empty;

	[JsonProperty ("purchase_date_pst")]
	public string purchase_date_pst = string.Empty;

	[JsonProperty ("bid")]
	public string bid = string.Empty;

	[JsonProperty ("item_id")]
	public long item_id;

	public iOSReceipt()
	{
	}

	/// <summary>
	/// Logs the raw string, then reads it as a transaction id only; no other field is filled. Text
	/// that is not a valid long makes TryParse set transaction_id to 0.
	/// </summary>
	public void ParseReceipt(string s)
	{
		Debug.Log ("RECEIPT = "+ s);
		long.TryParse (s, out transaction_id);

		Debug.Log ("Value Transaction Id = "+transaction_id);
	}
}
