/*
 * Event for the battle HUD. It names what changed, such as mana, the selected card, the loadout,
 * the queued card or battle start and end, and carries an untyped Config payload.
 */
using System;

namespace Hail
{
    public class BattleHudEvent : EventBase
    {
        public enum EventTypes
        {
            BATTLE_START,
            MANA_UPDATE   ,
            CARD_SELECTED ,
            LOADOUT_UPDATE,
            QUEUE_NEXT_CARD,
            BATTLE_END,
            UPDATE_SPECIAL,
        }

        public EventTypes EventType { get; private set; }
        public object Config { get; private set; }

        public BattleHudEvent(EventTypes eventType, object config, UnityEngine.Object source) : base(source)
        {
            this.EventType = eventType;
            this.Config = config;
        }
    }
}
