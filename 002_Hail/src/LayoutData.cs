/*
 * Turns layout rows of "x:y" strings into IntVector2 lists and serves them by ID. LayoutData
 * parses and caches its own points, and LayoutWrapper builds a dictionary of all layouts on the
 * first request.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using BELNEZA.Simulation;

public class LayoutWrapper : BELNEZA.Client.Gamedata.BaseGameData<LayoutData, string> {
    Dictionary<string, List<IntVector2>> _allLayouts = new Dictionary<string, List<IntVector2>>();

    public LayoutWrapper(){
    }

    /// <summary>
    /// Builds the dictionary only while it is empty. An unknown ID gets a fresh empty list. The
    /// returned lists are the cached ones, so changing them changes later results.
    /// </summary>
    public List<IntVector2> GetLayoutByID(string id) {
        if (_allLayouts.Count < 1) {
            ParseLayouts();
        }

        if (_allLayouts.ContainsKey(id)) {
            return _allLayouts[id];
        }
        return new List<IntVector2>();
    }

    void ParseLayouts() {
        _allLayouts.Clear();
        for (int i = 0; i < Items.Count; i++) {
            // IDs must be unique, because Dictionary.Add throws on a repeated key.
            _allLayouts.Add(Items[i].ID, Items[i].GetParsedLayout());
        }
    }
}

public class LayoutData {
    [JsonProperty("id")]
    public string ID;
    [JsonProperty("lo")]
    public List<string> Layout;

    List<IntVector2> _parsedLayout = new List<IntVector2>();

    /// <summary>
    /// Skips entries that do not have exactly one colon or whose parts are not integers: "3:4"
    /// gives (3,4), while "3:4:5" and "a:2" give nothing. A layout with no valid entries is parsed
    /// again on every call.
    /// </summary>
    public List<IntVector2> GetParsedLayout() {
        if (_parsedLayout.Count < 1) {
            for (int i = 0; i < Layout.Count; i++) {
                string[] parts = Layout[i].Split(':');
                if (parts.Length != 2) {
                    continue;
                }
                int x = 0, y = 0;
                if (int.TryParse(parts[0], out x) && int.TryParse(parts[1], out y)) {
                    _parsedLayout.Add(new IntVector2(x, y));
                }
            }
        }
        return _parsedLayout;
    }
}
