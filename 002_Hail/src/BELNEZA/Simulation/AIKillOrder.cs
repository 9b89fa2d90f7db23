namespace BELNEZA.Simulation
{
    /// <summary>
    /// An order to kill an agent.
    /// </summary>
    public class AIKillOrder
    {
        /// <summary>
        /// The ID of the Agent that's being attacked.
        /// </summary>
        public string AgentId;
        public int Slot;

        /// <summary>
        /// The tick at which the damage takes place.
        /// </summary>
        public int Tick;

        public AIAgent AIAgent;
        public bool WasExecuted;
        public AIDamageOrder DamageOrder;

        public AIKillOrder(){}
        public AIKillOrder(string agentId, int slot, int tick, AIDamageOrder order = null)
        {
            AgentId = agentId;
            Tick = tick;
            Slot = slot;
            DamageOrder = order;
        }

        public void ApplyKill()
        {
            // Pending damage from the dying agent is dropped before it dies.
            AISystem.Instance.RemoveDamagerOrdersBy(AgentId);

            // DEATH runs only once, and never for an agent already destroyed; AIAgent must be set
            // before this is called.
            if(AIAgent.Registers.ProgramIndex != (int)AIAgent.ProgramStates.DESTROYED)
            {
                AIAgent.ChangeProgram(AIAgent.ProgramStates.DEATH);
                AIAgent.Execute();
            }
        }
    }
}
