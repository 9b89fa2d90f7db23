/*
 * Builds a runtime card from its CardModel at a given level. Each listed unit id becomes as many
 * UnitData instances as its summon count, each at the card level plus that unit's offset. Agent
 * data is gathered from the units on first request and cached, and the consumable members forward
 * to the model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELNEZA.Client.Gamedata;
using BELNEZA.Simulation;

public class CardData : IConsumable
{
  private List<AgentData> _agentDatas;

  public CardData(CardModel model, int level = 1)
  {
    // With a null model nothing is set, so Model and Units stay null.
    if (model == null)
    {
      return;
    }

    Model = model;
    Level = level;

    Units = new List<UnitData>();
    for (int i = 0; i < model.Unit.Count; i++)
    {
      string unitId = model.Unit[i];

      // These defaults apply when SummonCount or LevelOffset is shorter than Unit. Example: count
      // 3 and offset -1 on a level 5 card add three units at level 4.
      int unitSummonCount = 1;
      int levelMod = Level;

      if (i < model.SummonCount.Count)
      {
        unitSummonCount = model.SummonCount[i];
      }
      if (i < model.LevelOffset.Count)
      {
        levelMod = Level + model.LevelOffset[i];
      }

      for (int j = 0; j < unitSummonCount; j++)
      {
        UnitModel unitModel = BELNEZA.Client.GamedataManager.Instance.Gamedata.Units.GetUnitModelByID(unitId);
        Units.Add(new UnitData(unitModel, model.ID, levelMod));
      }
    }
  }

  public int Level { get; private set; }
  public CardModel Model { get; private set; }
  public List<UnitData> Units { get; private set; }

  public List<AgentData> GetAgentDatas()
  {
    if (_agentDatas == null)
    {
      // Built once from Units; units added later are not included.
      _agentDatas = new List<AgentData>();
      for (int i = 0; i < Units.Count; i++)
      {
        _agentDatas.Add(Units[i].Data);
      }
    }
    return _agentDatas;
  }

  public string GetID()
  {
    return Model.ID;
  }

  public BELNEZA.Client.Consumables.Types ConsumableType()
  {
    return BELNEZA.Client.Consumables.Types.Card;
  }

  public string GetIcon()
  {
    return Model.Icon;
  }

  public int GetQuantity()
  {
    return 0;
  }

  public string GetLocalizedName()
  {
    return LocalizationManager.Instance.Localize(Model.LocalizationName);
  }

  public string GetLocalizedDescription()
  {
    return LocalizationManager.Instance.Localize(Model.LocalizationDescription);
  }

  public int GetSellValue()
  {
    return 0;
  }
}
