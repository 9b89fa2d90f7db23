/*
 * Looks up unit models by ID with a linear scan and caches the list of all model IDs on first
 * request.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

using UnityEngine;

public class UnitWrapper : BELNEZA.Client.Gamedata.BaseGameData<UnitModel, string>
{
    private List<string> _keys = new List<string>();

    /// <summary>
    /// Returns the first model whose ID matches, or null.
    /// </summary>
    public UnitModel GetUnitModelByID(string id)
    {
        foreach(UnitModel model in Items)
        {
            if(model.ID == id)
            {
                return model;
            }
        }
        return null;
    }

    public List<string> GetKeys()
    {
        // Built once from Items, after which calls return the same list. An empty table leaves the
        // list empty, so it is rescanned on each call.
        if( _keys == null || _keys.Count < 1)
        {
            foreach (UnitModel model in Items)
            {
                _keys.Add(model.ID);
            }
        }
        return _keys;
    }
}
