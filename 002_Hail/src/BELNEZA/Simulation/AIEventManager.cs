using System.Collections.Generic;
using BELNEZA.Simulation;

namespace BELNEZA.Simulation
{
    /// <summary>
    /// This class serves as a centralized event manager, storing all changes
    /// over a tick and sending them back to the client-side.
    /// </summary>
    public class AIEventManager
    {
        public delegate void AIEventDel(AIEvent e);
        private event AIEventDel _allEvents;
        private Dictionary<AIAgent, AIEventDel> _agentEvents = new Dictionary<AIAgent, AIEventDel>();

        /// <summary>
        /// Set by the last instance built and cleared by CleanUp, so it is null between games.
        /// </summary>
        public static AIEventManager Instance { get; private set; }

        public AIEventManager()
        {
            Instance = this;
        }

        /// <summary>
        /// Register listener for every AIEvent posted
        /// </summary>
        /// <param name="l"></param>
        public void RegisterForAllEvents(IAIEventListener l)
        {
            // Removing first keeps a listener from being added twice if it registers again.
            _allEvents -= l.OnAIEvent;
            _allEvents += l.OnAIEvent;
        }

        /// <summary>
        /// Unregister listener for every AIEvent posted
        /// </summary>
        /// <param name="l"></param>
        public void UnRegisterForAllEvents(IAIEventListener l)
        {
            _allEvents -= l.OnAIEvent;
        }

        /// <summary>
        /// Register listener for that agent's events only.
        /// </summary>
        public void RegisterAgentEvents(AIAgent agent, IAIEventListener l)
        {
            // The same remove-then-add guard is used per agent; an entry stays in the map when its
            // last listener leaves.
            if (_agentEvents.ContainsKey(agent))
            {
                _agentEvents[agent] -= l.OnAIEvent;
                _agentEvents[agent] += l.OnAIEvent;
            }
            else
            {
                _agentEvents.Add(agent, l.OnAIEvent);
            }
        }

        /// <summary>
        /// Unregister listener for that agent's events only.
        /// </summary>
        public void UnregisterAgentEvents(AIAgent agent, IAIEventListener l)
        {
            if (!_agentEvents.ContainsKey(agent))
                return;

            _agentEvents[agent] -= l.OnAIEvent;
        }

        public void Post(AIEvent e)
        {
            // All-event listeners always run first; agent listeners run only when the event has an
            // agent with live handlers.
            _allEvents?.Invoke(e);

            if (e.Agent == null)
                return;

            if (!_agentEvents.ContainsKey(e.Agent))
                return;

            if (_agentEvents[e.Agent] == null)
                return;

            _agentEvents[e.Agent](e);
        }

        public void CleanUp()
        {
            Instance = null;
        }
    }
}
