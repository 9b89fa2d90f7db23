/*
 * Describes one simulation event as an agent, a type from AIEventTypes and an optional payload.
 * AIEventManager.Post hands each event to every all-event listener, then to that agent's own
 * listeners.
 */
namespace BELNEZA.Simulation
{
    /// <summary>
    /// An event triggered over the course of a game.
    /// </summary>
    public class AIEvent
    {
        /// <summary>
        /// May be null, as with the splash indicator that AIDamageOrder posts; Post then reaches
        /// only the all-event listeners.
        /// </summary>
        public AIAgent Agent;
        public AIEventTypes EventType;
        /// <summary>
        /// Untyped payload whose type depends on EventType, such as AIConfig_Splash for
        /// SPLASH_INDICATOR.
        /// </summary>
        public object Arg;

        public enum AIEventTypes
        {
            MOVE,
            ATTACK,
            DEATH,
            AUDIO,
            DEPLOY,
            /// <summary>
            /// MOVE through DEPLOY are 0 to 4, HEALTH_UPDATED is 5, DEACTIVATE and DEATH_SELF
            /// follow as 6 and 7, SPAWN is 8 and PRESPAWN 9, and later members count on from 10;
            /// inserting or reordering members before PRESPAWN can shift these values or create
            /// duplicates.
            /// </summary>
            SPAWN = 8,
            HEALTH_UPDATED = 5,
            DEACTIVATE,
            DEATH_SELF,
            PRESPAWN = 9,
            DEPLOY_SUCCESSFUL,
            CHANGE_STATE,
            LAND,
            DAMAGE,
            ENERGY_GENERATION,
            TIMER_END,
            ON_TICK_HIT_SECOND,
            TICK,
            CHARGE_START,
            CHARGE_END,
            CHARGE_HIT,
            ENERGY_ESCALATION,
            SPAWN_DAMAGE,
            DEATH_DAMAGE,
            ATTACK_END,
            ATTACK_COMPLETE,
            RESET,
            CREATE_UNIT,
            CARD_USED,
            SELF_PROJECTILE,
            SPLASH_INDICATOR,
            STUN_START,
            STUN_END,
            IDLE,
            TRANSFORM,
            TRANSFORM_REVERT,
            SHIELD_DEPLETED,
            CARD_LOAD,
            SLOW_START,
            SLOW_END,
            KNOCKBACK_START,
            KNOCKBACK_END,
            JUMP_START,
            JUMP_END,
            SHIELD_RECHARGE,
            CANCEL_ATTACK,
            MANA_GENERATION,
            SPAWN_SPECIAL,
            DESTROY,
            UPDATE_SPECIAL_COOLDOWN,
            ACTIVATE_SPECIAL,
            BOOST_START,
            BOOST_END,
            IMMUNE_START,
            IMMUNE_END,
            RESET_LOADOUT,
            AWAKE,
            DAMAGE_ORDER,
            MISSED_ACTION,
            STONE_START,
            STONE_END,
            STEALTH_START,
            STEALTH_END,
            STEALTH_HIT,
            SHORT_MANA,
            ACT,
            HEAL,
            OBJECTIVE_SCORE,
            END_MATCH,
            EMOTE,
            RESTORE_ACTOR,
            TAILWIND_START,
            TAILWIND_END,
            TAILWIND_HIT,
            PASSIVE_DAMAGE_HIT,
            THROW,
            CATCH,
            WEB_START,
            WEB_END,
            HIT
        }

        /// <summary>
        /// arg defaults to null for events that carry no payload.
        /// </summary>
        public AIEvent(AIAgent agent, AIEventTypes eventType, object arg = null)
        {
            Agent = agent;
            Arg = arg;
            EventType = eventType;
        }

    }
}
