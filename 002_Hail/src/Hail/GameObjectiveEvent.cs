/*
 * Event marking a game objective's start or completion. The objective comes from the source
 * itself, so it is null unless the sender is a HailGameObjective.
 */
using System;

namespace Hail
{
    public class GameObjectiveEvent : EventBase
    {
        public enum EventTypes
        {
            START,
            COMPLETE,
        }

        public EventTypes EventType { get; private set; }
        public HailGameObjective Objective { get; private set; }

        public GameObjectiveEvent(EventTypes e, UnityEngine.Object source) : base(source)
        {
            this.EventType = e;
            this.Objective = source as HailGameObjective;
        }
    }
}
