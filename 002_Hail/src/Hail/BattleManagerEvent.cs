/*
 * Event carrying a battle-manager signal and its sender; the only defined kind marks the end of a
 * battle.
 */
using System;

namespace Hail
{
    public class BattleManagerEvent : EventBase
    {
        public enum EventTypes
        {
            BATTLE_END,
        }

        public EventTypes EventType { get; private set; }

        public BattleManagerEvent(EventTypes eventType, UnityEngine.Object source) : base(source)
        {
            this.EventType = eventType;
        }
    }
}
