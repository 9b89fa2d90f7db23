/*
 * Event about an AI-controlled actor. It carries whether the actor spawned, was killed or changed
 * health, the actor involved, and the object that sent it.
 */
using System;

namespace Hail
{
    public class AIAgentEvent : EventBase
    {
        public enum EventTypes
        {
            SPAWNED,
            KILLED,
            HEALTH_CHANGE,
        }

        public EventTypes EventType { get; private set; }
        public HailActor Actor { get; private set; }

        public AIAgentEvent(EventTypes e, HailActor actor, UnityEngine.Object source) : base(source)
        {
            this.EventType = e;
            this.Actor = actor;
        }
    }
}
