using UnityEngine;
using BELNEZA;



namespace BELNEZA.Simulation {
    /// <summary>
    /// Debug mode
    /// </summary>
    public static class SandboxAISystemHelper {


        /// <summary>
        /// Show the event log
        /// </summary>
        public static bool ShowEvents;

        /// <summary>
        /// Shows the agent target if any
        /// </summary>
        public static bool ShowTargets;

        /// <summary>
        /// Shows running programs
        /// </summary>
        public static bool ShowPrograms;

        /// <summary>
        /// Shows unit ranges during play mode
        /// </summary>
        public static bool ShowRange;

        /// <summary>
        /// Show agent kill order
        /// </summary>
        public static bool ShowDamageOrder;

        /// <summary>
        /// Show damage register dictionary
        /// </summary>
        public static bool ShowDamageRegister;

        /// <summary>
        /// Show agent config properties
        /// </summary>
        public static bool ShowConfig;

        /// <summary>
        /// Show distance to selected target
        /// </summary>
        public static bool ShowDistance;

        /// <summary>
        /// Show the Reload GO
        /// </summary>
        public static bool ShowCharge;

        /// <summary>
        /// Shows the cooldown timer
        /// </summary>
        public static bool ShowTimer;

        /// <summary>
        /// Shows remaining lifetime
        /// </summary>
        public static bool ShowLifetime;

        /// <summary>
        /// Shows interacting agent
        /// </summary>
        public static bool ShowInteract;

        /// <summary>
        /// Shows if agent can be deactivate
        /// </summary>
        public static bool ShowDeactivate;

        /// <summary>
        /// Shows the multiplier level
        /// </summary>
        public static bool ShowMultiplier;

        /// <summary>
        /// Shows the splash level
        /// </summary>
        public static bool ShowSplash;

        /// <summary>
        /// Shows all agent stats
        /// </summary>
        public static bool ShowStats;

        /// <summary>
        /// Show the corutina timer reset
        /// </summary>
        public static bool ShowRunning;

        /// <summary>
        /// Shows the animator state
        /// </summary>
        public static bool ShowAnimator;

        /// <summary>
        /// Shows debug skill effects
        /// </summary>
        public static bool ShowEffects;

        /// <summary>
        /// Shows debug info about selected transform (position, rotation, etc)
        /// </summary>
        public static bool ShowTransform;

        /// <summary>
        /// Shows the kill/damage order
        /// </summary>
        public static bool ShowKillOrder;

        /// <summary>
        /// Show Unit delay in seconds
        /// </summary>
        public static bool ShowDelay;

        /// <summary>
        /// Shows the Unit Projectile component
        /// </summary>
        public static bool ShowProjectile;

        /// <summary>
        /// Shows the Primitive Curve component
        /// </summary>
        public static bool ShowPC;

        /// <summary>
        /// Shows the Unit State machine
        /// </summary>
        public static bool ShowStates;

        /// <summary>
        /// Shows and compare different properties
        /// </summary>
        public static bool ShowCompare;

        /// <summary>
        /// Stop the bot agent to calc paths
        /// </summary>
        public static bool BotInactive;

        /// <summary>
        /// Don't move the selected agent
        /// </summary>
        public static bool DontMove;

        /// <summary>
        /// Selected agents don't tick
        /// </summary>
        public static bool DontTickAgents;

        /// <summary>
        /// Give infinite Mana min and cap
        /// </summary>
        public static bool InfiniteMana;

        /// <summary>
        /// No Mana
        /// </summary>
        public static bool NoMana;

        /// <summary>
        /// Don't activate server AI
        /// </summary>
        public static bool DontLoadServerAI;

        /// <summary>
        /// Make all Performers invincible
        /// </summary>
        public static bool AllInvincible;

        /// <summary>
        /// Make all Performers invincible but decrease HP by 1
        /// </summary>
        public static bool OneDamage;

        /// <summary>
        /// Change camera settings to suit trailers, also disable score
        /// </summary>
        public static bool TrailerMode;

        /// <summary>
        /// Change Inverts the isometric position into x,y not z,y
        /// </summary>
        public static bool InvertPos;

        /// <summary>
        /// Monitor index set to the players
        /// </summary>
        public static string MonitorIndex = string.Empty;

        /// <summary>
        /// Show the event log
        /// </summary>
        public static bool PrintLog = true;

    }
}
