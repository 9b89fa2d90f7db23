/*
 * Builds a player's tower from a card at a chosen objective. Execute looks up the card model,
 * builds agents at Level with positions from GetLayouts, registers them as tower agents, and then
 * queues a CreateAgentAISystemCommand at the current tick to add them. The command's own tick is
 * TotalTicks at the moment it is constructed.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELNEZA.Simulation
{
	public class CreateTowerAISystemCommand : BaseAISystemCommand
	{
        [JsonProperty("objective_index")]
		public int ObjectiveIndex;
        [JsonProperty("tower_level")]
        public int Level;
        [JsonProperty("card_id")]
        public string CardId;
		
		public CreateTowerAISystemCommand()
		{
		}

		public CreateTowerAISystemCommand(int slot, string cardId, int level, int objectiveIndex, AISystem aiSystem) : base(aiSystem.TotalTicks, slot, aiSystem, null, null)
		{
		    CardId = cardId;
		    Level = level;
		    ObjectiveIndex = objectiveIndex;
		}

		[JsonIgnore]
        public override bool CanBeUserGenerated
        {
            get
            {
                return false;
            }
        }

        public override void Execute()
		{
            AICardModel model = _aiSystem.GameDataProvider.GetCardModel(CardId);
            AICardData data = new AICardData(model, Level, 0);
			List < AIAgent > agents = AIAgentFactory.CreateAgents(Slot, data.GetAgentDatas(), GetLayouts(model,Slot,ObjectiveIndex), ObjectiveIndex, false);
		    // Registration happens here, before the creation command is queued.
		    _aiSystem.RegisterTowerAgents(agents);
		    CreateAgentAISystemCommand command = new CreateAgentAISystemCommand(agents, _aiSystem.TotalTicks, _aiSystem);
		    _aiSystem.AddAISystemCommand(command);
		}

        /// <summary>
        /// Picks fixed coordinates for objective indices 4, 1 and 2. One set is used for the
        /// LocalPriority slot and another for any other slot. In the second set, objectives 1 and 2
        /// swap x values and use different y values. Any other index returns null.
        /// </summary>
        private List<IntVector2> GetLayouts(AICardModel model, int slot, int objectiveIndex)
		{
            if (slot == _aiSystem.LocalPriority)
            {
			    switch (objectiveIndex)
			    {
			        case 4:
			            return AISystem.Instance.GetLayout(model.Layout,9000,3000,slot);
                    case 1:
                        return AISystem.Instance.GetLayout(model.Layout,14500,6500,slot);
                    case 2:
                        return AISystem.Instance.GetLayout(model.Layout,3500,6500,slot);
                }
            }
            else
            {
                switch (objectiveIndex)
                {
                    case 4:
                        return AISystem.Instance.GetLayout(model.Layout,9000,29000,slot);
                    case 1:
                        return AISystem.Instance.GetLayout(model.Layout,3500,25500,slot);
                    case 2:
                        return AISystem.Instance.GetLayout(model.Layout,14500,25500,slot);
                }
            }
			return null;
		}
	}
}
