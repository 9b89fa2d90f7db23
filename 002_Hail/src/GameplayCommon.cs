/*
 * Declares the shared gameplay enumerations inside a partial class: bot AI actions and roles, card
 * kinds, movement, player sides, rarity and targeting. They hold no state, have no methods and
 * need no call order.
 */
using System;

public partial class GameplayCommon {
    public enum BotAIActions {
        play_next_f_unit,
        play_next_f_tower,
        play_next_e_unit,
        play_next_e_tower,
        play_bridge,
        target_e_tower,
        target_e_unit
    }

    public enum BotAIRoles {
        OFFENSIVE,
        DEFENSIVE,
        SUPPORT,
        TANK,
        SPAWNER,
        BUILDING,
        DRONE
    }

    public enum CardTypes {
        TROOP,
        BUILDING,
        SPELL,
        TOWER,
        SPECIAL,
        SPANWED,
    }

    /// <summary>
    /// Unlike MovementTypes below, this set has a NEUTRAL member instead of separate BUILDING and
    /// SPELL members.
    /// </summary>
    public enum MoveTypes {
        NEUTRAL,
        GROUND,
        AIR
    }

    public enum MovementTypes {
        BUILDING,
        GROUND,
        AIR,
        SPELL
    }

    public enum PlayerTypes {
        PLAYER,
        OPPONENT
    }

    public enum RarityTypes {
        Common,
        Rare,
        Epic,
        Legendary
    }

    public enum TargetTeamTypes {
        ENEMY,
        FRIENDLY
    }

    [Flags]
    public enum TargetTypes {
        BUILDING,
        GROUND,
        GROUND_AIR,
        SPELL
    }
}
