/*
 * Game-level event naming a change of game state, a score or an objective, along with the object
 * that posted it.
 */
using System;

namespace Hail
{
    public class HailGameEvent : EventBase
    {
        public enum EventTypes
        {
            GAME_STATE_CHANGE,
            SCORE,
            OBJECTIVE,
        }

        public EventTypes EventType { get; private set; }

        public HailGameEvent(EventTypes eventType, UnityEngine.Object source) : base(source)
        {
            this.EventType = eventType;
        }
    }
}
