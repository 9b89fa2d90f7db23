/*
 * Plain data record with no behavior that Newtonsoft.Json fills from JSON, binding each public
 * field to the short key named in its attribute.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class ProgramData
{
	/// <summary>
	/// When a key is absent, its field keeps its default: lists stay null, ints zero, bools false.
	/// </summary>
	[JsonProperty("id")]
	public string ID;
	[JsonProperty("andcond")]
	public List<string> AndConditions;
	[JsonProperty("orcond")]
	public List<string> OrConditions;
	[JsonProperty("cond")]
	public List<string> Condition;
	[JsonProperty("ctype")]
	public bool And;
	
	[JsonProperty("order")]
	public int Order;
	[JsonProperty("spc")]
	public int Special;
	[JsonProperty("state")]
	public int State;

	[JsonProperty("commands")]
	public List<string> Commands;

	[JsonProperty("bypass")]
	public bool Bypass;
}
