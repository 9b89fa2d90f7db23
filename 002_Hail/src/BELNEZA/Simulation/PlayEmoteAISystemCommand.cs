/*
 * Posts an emote event with the stored emote object as its payload when executed. The tick is the
 * TotalTicks of AISystem.Instance at construction.
 */
namespace BELNEZA.Simulation
{
    public class PlayEmoteAISystemCommand : BaseAISystemCommand
    {
        public object EmoteObj;
		
        public PlayEmoteAISystemCommand()
		{
		}

		public PlayEmoteAISystemCommand(int slot, object emoteObj, AISystem aiSystem) 
            : base(AISystem.Instance.TotalTicks, slot, aiSystem, null, null)
		{
            EmoteObj = emoteObj;
        }

        public override void Execute()
        {
            AIEventManager.Instance.Post(new AIEvent(null, AIEvent.AIEventTypes.EMOTE, EmoteObj));
        }

    }
}
