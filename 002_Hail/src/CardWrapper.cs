/*
 * Holds card models keyed by id and serves id lists and type filters over them. The all-ids and
 * available-ids lists are filled from Items on first call and then kept. Both skip duplicate ids,
 * and the available list also skips cards whose AvailableDate is not 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

/// <summary>
/// Servercardwrapper
/// </summary>
public class CardWrapper : BELNEZA.Client.Gamedata.BaseGameData<CardModel, string>
{
  private List<string> _keys = new List<string>();
  private List<string> _availableKeys = new List<string>();
  
  public CardWrapper()
  {

  }

  public CardModel GetCardModelByID(string id)
  {
    return FindByPK(id);
  }

  public List<string> GetKeys()
  {
    // An empty list means "not built", so with empty Items the scan repeats on every call. Callers
    // get the kept list itself, so any change they make persists.
    if (_keys.Count < 1)
    {
      foreach (CardModel cardModel in Items)
      {
        if (_keys.Contains(cardModel.ID))
        {
          continue;
        }
        _keys.Add(cardModel.ID);
      }
    }
    return _keys;
  }

  public List<string> GetAvailableKeys()
  {
    if (_availableKeys.Count < 1)
    {
      foreach (CardModel cardModel in Items)
      {
        if (!_availableKeys.Contains(cardModel.ID) && cardModel.AvailableDate == 0)
        {
          _availableKeys.Add(cardModel.ID);
        }
      }
    }    
    return _availableKeys;
  }

  public List<CardModel> GetCardsByType(GameplayCommon.CardTypes type)
  {
    List<CardModel> cards = new List<CardModel>();

    for (int i = 0; i < Items.Count; i++)
    {
      if (Items[i].CardType == type)
      {
        cards.Add(Items[i]);
      }
    }

    return cards;
  }
}
