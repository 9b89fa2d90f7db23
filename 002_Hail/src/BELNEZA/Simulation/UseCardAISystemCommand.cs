/*
 * Plays a card for a slot at a board position. The constructor sets the tick to the request tick
 * plus the spawn delay and records the card cost. AddedForExecute reserves a grid cell for card
 * type 1. Execute spends energy, starts the cooldown, clamps the position where needed and hands
 * agent creation to AIAgentFactory. It is the only command here that reports itself as
 * user-generated.
 */
using Newtonsoft.Json;

namespace BELNEZA.Simulation
{
    [System.Serializable]
	public class UseCardAISystemCommand : BaseAISystemCommand
	{
        [JsonProperty("card_level")]
        public int Level;
        [JsonProperty("card_id")]
        public string CardId;
        [JsonProperty("spawn_tick")]
        public int SpawnTick;
        [JsonProperty("spawn_delay")]
        public int SpawnDelay;
        [JsonProperty("pos_x")]
        public int PositionX;
        [JsonProperty("pos_y")]
        public int PositionY;
        [JsonProperty("action_id")]
        public string ActionID;
        [JsonProperty("last_action_id")]
        public string LastActionID;
        [JsonProperty("cost")]
        public int Cost;

        [JsonIgnore]
		public int ActionIndex;
		[JsonIgnore]
		public IntVector2 _snapPos;

		public UseCardAISystemCommand()
		{
		}

		/// <summary>
		/// Example: tick 100 with spawnDelay 20 gives Tick 120, SpawnTick 100 and SpawnDelay 20.
		/// Cost is read from the card model here, and Execute charges this stored value.
		/// </summary>
		public UseCardAISystemCommand(int slot, int card_level, string card_id, int tick, int spawnDelay, int posX, int posY, AISystem aiSystem) : base(tick + spawnDelay, slot, aiSystem, null, null)
		{
            CardId = card_id;
            Level = card_level;
		    SpawnTick = tick;
		    SpawnDelay = spawnDelay;
		    PositionX = posX;
		    PositionY = posY;

            AICardModel model = AISystem.Instance.GameDataProvider.GetCardModel(CardId);
		    Cost = (int)model.Cost;
        }

        [JsonIgnore]
	    public override int SortIndex
	    {
	        // Offsets the base index by ActionIndex; for example, Index 10 with ActionIndex 2
	        // sorts as 12.
	        get
	        {
	            return Index + ActionIndex;
	        }
	    }

        [JsonIgnore]
		public override bool CanBeUserGenerated
		{
			get
			{
				return true;
			}
		}

		public override void AddedForExecute()
		{
		    AICardModel model = AISystem.Instance.GameDataProvider.GetCardModel(CardId);
            // Card type 4 needs no preparation. For type 1, the position is converted for this
            // slot, snapped to the grid and marked occupied, and _snapPos keeps that cell so a
            // failed Execute can free it.
            if (model.CardType == 4)
		        return;
		    
			AIConfig_UseCard config = new AIConfig_UseCard(this,PositionX,PositionY);

		    if (model.CardType == 1)
		    {
		        var v = AISystem.Instance.GetInversePosition(new IntVector2(config.PosX, config.PosY), Slot);
		        _snapPos = AIWorld.GridToSnap(new IntVector2(v.X, v.Y));
		        AIWorld.Instance.AddBuildingToOccupied(_snapPos);
		    }
		}

	    public virtual bool CanExecute()
	    {
	        AICardModel model = _aiSystem.GameDataProvider.GetCardModel(CardId);
	        // Compares the player's energy with the model's current cost, not with the stored
	        // Cost.
	        bool canExecute = AISystem.Instance.CurrentState.GetAIPlayerForSlot(Slot).energy >= model.Cost;
	        return canExecute;
	    }

        public override void Execute()
		{
            AICardModel model = _aiSystem.GameDataProvider.GetCardModel(CardId);
            // SpendEnergy decides success, and the callback hears the result before any spawn
            // work. On failure, team 0 gets reset and short-mana events and its reserved cell is
            // released.
            bool canSpawn = AISystem.Instance.SpendEnergy(Slot, Cost);
            SuccessCallback?.Invoke(canSpawn);
            if (!canSpawn)
            {
                if (AISystem.SlotToTeam(Slot) == 0)
                {
                    AIEventManager.Instance.Post(new AIEvent(null, AIEvent.AIEventTypes.RESET_LOADOUT, null));
                    AIEventManager.Instance.Post(new AIEvent(null, AIEvent.AIEventTypes.SHORT_MANA, null));
                    AIWorld.Instance.RemoveBuildingFromOccupied(_snapPos);
                }
                return;
            }

		    AICardData data = new AICardData(model, Level, 0);


            // Types 2 and 4 skip the timer and the clamping below, and type 4 also skips the
            // cooldown.
            bool BotSpawn = model.CardType == 2 || model.CardType == 4;
            if (model.CardType != 4)
            {
                var config = new AIConfig_UseCard(this,PositionX,PositionY);
                AISystem.Instance.StartUseCardCooldown(Slot, config);
            }
            var instancePosition = new IntVector2(PositionX,PositionY);
            var position = AISystem.Instance.GetInversePosition(new IntVector2(PositionX,PositionY), Slot);

            if (!BotSpawn && !model.FreeSpawn)
		    {
		        var player = AISystem.Instance.CurrentState.GetAIPlayerForSlot(Slot);

		        // The clamps run in order (bridges, then bounds, then spawnable area), and each
		        // one sees the previous result. The third argument to ClampToBridges is the Y
		        // value from before clamping.
		        AIWorld.ClampToBridges(ref position.X, ref position.Y, position.Y);
		        AIWorld.ClampInBounds(ref position.X, ref position.Y);
		        AIWorld.ClampInSpawnableArea(ref position.X, ref position.Y, AISystem.SlotToTeam(Slot), model.CardType, (int)player.objective);
		    }

            // The layout is built around the clamped position, and Tick equals the constructor-set
            // Tick.
            var aiAgentFactoryConfig = new AIAgentFactory.Config()
            {
                Tick = SpawnTick + SpawnDelay,
                Slot = Slot,
                AgentDatas = data.GetAgentDatas(),
                Origin = new IntVector2(position.X, position.Y),
                Layouts = AISystem.Instance.GetLayout(model.Layout, position.X, position.Y, Slot),
                ShowTimer = !BotSpawn,
                Spawned = false,
                SpawnInterval = (int) model.SpawnInterval,
                ActInterval = (int) model.ActInterval,
            };

            AIAgentFactory.CreateAgentsAndCommand(aiAgentFactoryConfig, AISystem.Instance, ActionID, null);
		}
	}
}
