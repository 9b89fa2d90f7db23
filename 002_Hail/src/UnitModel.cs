/*
 * Plain data record that Newtonsoft.Json fills, binding each public field to the short JSON key in
 * its attribute.
 */
using Newtonsoft.Json;

public class UnitModel
{
	[JsonProperty("id")]
	public string ID;
	[JsonProperty("ch")]
	public string Character;
	[JsonProperty("pr")]
	public string Program;
	[JsonProperty("stats")]
	public string StatsJSON;
	[JsonProperty("gr")]
	public string GrowthFormula;
	[JsonProperty("sip")]
	public string RangeIndicatorPrefab;
	[JsonProperty("hbs")]
	public int HealthBarSize;
}
