/*
 * Pairs a unit model with the card id and level it was summoned at, building its AgentData from
 * the model's StatsJSON through AgentData.CreateAgent; the second constructor copies all four
 * properties from another instance.
 */
using BELNEZA.Keystone;

namespace BELNEZA.Simulation
{
    public class AIUnitData
    {
        public AIUnitData(AIUnitModel model, string cardId, int level = 1)
        {
            CardID = cardId;
            Model = model;
            Level = level;

            Data = AgentData.CreateAgent(cardId, Level, model.StatsJSON);
        }

        public AIUnitData(AIUnitData data)
        {
            CardID = data.CardID;
            Level = data.Level;
            Model = data.Model;
            Data = data.Data;
        }
        
        public string CardID { get; private set; }
        public int Level { get; private set; }
        public AIUnitModel Model { get; private set; }
        public AgentData Data { get; private set; }
    }
}
