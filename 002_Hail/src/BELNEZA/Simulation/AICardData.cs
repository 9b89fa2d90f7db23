/*
 * Builds a card's unit instances from its AICardModel at a given level and exposes their
 * AgentData. The constructor expands each unit id into copies, looking each model up through
 * AISystem's GameDataProvider; GetAgentDatas gathers those units' Data on first call and returns
 * that same list afterwards.
 */
using System.Collections.Generic;

namespace BELNEZA.Simulation
{
    public class AICardData
    {
        private List<AgentData> _agentDatas;

        public AICardData(AICardModel model, int level = 1, int quantity = 0)
        {
            if (model == null)
                return;

            Model = model;
            Level = level;
            Quantity = quantity;

            Units = new List<AIUnitData>();

            for (int i = 0; i < model.Unit.Count; i++)
            {
                string unitId = model.Unit[i];
                int unitCount = 1;
                int unitLevel = Level;

                // Missing entries fall back to one copy at the card's level: Unit [a, b],
                // SummonCount [3], LevelOffset [0, 2] at level 5 gives three a at 5 and one b at
                // 7.
                if (i < model.SummonCount.Count) { unitCount = model.SummonCount[i]; }
                if (i < model.LevelOffset.Count) { unitLevel = Level + model.LevelOffset[i]; }

                for(int k = 0; k < unitCount; k++)
                {
                    AIUnitModel unitModel = AISystem.Instance.GameDataProvider.GetUnitModel(unitId);
                    Units.Add(new AIUnitData(unitModel, model.ID, unitLevel));
                }
            }
        }

        public int Level { get; private set; }
        public int Quantity { get; private set; }
        public AICardModel Model { get; private set; }
        public List<AIUnitData> Units { get; private set; }

        public List<AgentData> GetAgentDatas()
        {
            // Lazy eval
            if (_agentDatas == null)
            {
                _agentDatas = new List<AgentData>();
                for (int i = 0; i < Units.Count; i++)
                {
                    _agentDatas.Add(Units[i].Data);
                }
            }
            return _agentDatas;
        }
    }
}
