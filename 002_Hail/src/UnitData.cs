/*
 * Bundles a unit's card ID, level and model with the AgentData built from the model's stats JSON.
 * The copy constructor shares the same model and agent objects.
 */
using BELNEZA.Simulation;
using OZ.GameplayCommon;

public class UnitData
{
	public string CardID
	{
        get; private set;
	}

	public int Level
    {
        get; private set;
    }

    public UnitModel Model
    {
        get; private set;
    }

	public AgentData Data
    {
        get; private set;
    }

	public UnitData(UnitModel model, string cardId, int level = 1)
	{
		this.CardID = cardId;
		this.Model = model;
		this.Level = level;

		// An empty stats JSON is only logged, and CreateAgent is still called with it.
		if (string.IsNullOrEmpty(model.StatsJSON))
		{
			UnityEngine.Debug.LogError(model.ID + " has invalid stats json");
        }

        this.Data = AgentData.CreateAgent(cardId, Level, model.StatsJSON);
	}

	public UnitData(UnitData data)
	{
		CardID = data.CardID;
        Level = data.Level;
        Model = data.Model;
        Data = data.Data;
	}
}
