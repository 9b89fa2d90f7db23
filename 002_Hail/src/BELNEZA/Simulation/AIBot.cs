/*
 * Runs one computer-controlled player slot: each tick it decides whether to act, rebuilds a
 * picture of the board, picks a card from its loadout tray, finds where to place it and queues a
 * UseCardAISystemCommand with AISystem. TickBot drives CanUpdate, UpdateBotState,
 * FindCardIndexFromTray and GetCardPlayPos, which hands most cases to GetCardPlayPosFromAction and
 * the Pick helpers. They all share CurrentBotInfo, whose chosen card index lasts across ticks
 * until the card is played or dropped. OnAIEvent counts opponent plays and shortens the pending
 * wait. AddCards must run before the first TickBot, and Cleanup undoes the constructor's event
 * registration.
 */
using System.Collections.Generic;
using static GameplayCommon;
using BELNEZA.Keystone;
using BELNEZA.Services;
using BELNEZA.Services.Analytics;

namespace BELNEZA.Simulation
{
    public class AIBot : IAIEventListener
    {
        /// <summary>
        /// Only the player's objective value is read: it filters agents in UpdateBotState, widens
        /// the attack band and is passed to spawn snapping.
        /// </summary>
        private AISystem.Player Player;
        /// <summary>
        /// Slot identifies this bot in energy queries and commands, and Team, derived from it, is
        /// compared against agent slots and event teams.
        /// </summary>
        private int Slot;
        private int Team;
        private AIBotBehaviourData BotData;
        /// <summary>
        /// Set by AddCards; TickBot and every card lookup dereference it, so it must be set before
        /// the first tick.
        /// </summary>
        private AICardLoadout CardLoadout;

        /// <summary>
        /// Snapshot and timers shared by all decision methods; the lists, ratings and threat are
        /// rebuilt by UpdateBotState each tick, while the card index and countdown fields carry
        /// over between ticks.
        /// </summary>
        public class BotStateInfo
        {
            public BotStates BotState;

            /// <summary>
            /// Summed power, health plus damage, of friendly ground agents on each side of x 9000;
            /// the defensive pair holds the same sums for enemy agents.
            /// </summary>
            public int LeftOffensiveRating;
            public int RightOffensiveRating;
            public int LeftDefensiveRating;
            public int RightDefensiveRating;

            public List<AIRegisters> FriendlyUnits = new List<AIRegisters>();
            public List<AIRegisters> EnemyUnits = new List<AIRegisters>();

            public List<AIRegisters> FriendlyBuildings = new List<AIRegisters>();
            public List<AIRegisters> EnemyBuildings = new List<AIRegisters>();

            /// <summary>
            /// The enemy chosen by FindImminentThreat, or null; it is non-null exactly when
            /// UpdateBotState picks RepelThreat.
            /// </summary>
            public AIRegisters ImminentThreat;

            /// <summary>
            /// Cleared once the special is issued and never set again, so the special is used at
            /// most once per bot.
            /// </summary>
            public bool SpecialAvailable = true;

            /// <summary>
            /// Tray index of the card the bot is working toward; -1 means none is chosen, and a
            /// chosen index is kept across ticks while waiting for energy.
            /// </summary>
            public int CardToPlayIndex = -1;

            /// <summary>
            /// Y band used to clamp or randomise non-spell spawn positions; it is set from the
            /// state left by the previous UpdateBotState call.
            /// </summary>
            public int ZoneMinY;
            public int ZoneMaxY;

            public int OpponentCardsPlayed;
            /// <summary>
            /// Counts up once per CanUpdate call only while it is still under ActionFrequency
            /// seconds, and is reset to 0 after a card is played.
            /// </summary>
            public int TicksSinceLastAction;
            /// <summary>
            /// Countdown in ticks; while it is above zero CanUpdate decrements it and blocks any
            /// action.
            /// </summary>
            public int NextCardTickWait;
        };

        /// <summary>
        /// Values are cast from the integers in a card's AIActions list, so the member order here
        /// must match the values parsed from BotAIActions.
        /// </summary>
        private enum BotActions
        {
            play_next_f_unit,
            play_next_f_tower,
            play_next_e_unit,
            play_next_e_tower,
            play_bridge,

            target_e_tower,
            target_e_unit, // not used
        };

        /// <summary>
        /// A state's integer value indexes a card's AIActions list, so reordering these members
        /// changes which action each state uses.
        /// </summary>
        public enum BotStates
        {
            Neutral,
            Attacking,
            Defending,
            RepelThreat,
        };

        /// <summary>
        /// Y bands for spawn zones and threat detection; neighbouring zones share edges, and zone 0
        /// has only a lower bound because the attack band runs from it up to ZONE_1_MAX_Y.
        /// </summary>
        public const int ZONE_3_MAX_Y = 31998;
        public const int ZONE_3_MIN_Y = 25998;
        public const int ZONE_2_MAX_Y = 25998;
        public const int ZONE_2_MIN_Y = 20998;
        public const int ZONE_1_MAX_Y = 20998;
        public const int ZONE_1_MIN_Y = 16000;
        public const int ZONE_0_MIN_Y = 10000;

        private BotStateInfo CurrentBotInfo = new BotStateInfo();
        
        public AIBot(AISystem.Player player, int slot, AIBotBehaviourData botData)
        {
            Player = player;
            Slot = slot;
            Team = AISystem.SlotToTeam(slot);
            BotData = botData;

            // A zero ActionFrequency in the data falls back to a game constant; if that string
            // does not parse, TryParse leaves 0 and CanUpdate then skips the frequency gate
            // entirely.
            if (BotData.ActionFrequency == 0)
            {
                int frequency = 0;
                int.TryParse(AISystem.Instance.GameDataProvider.GetConstant("pvp_bot_action_frequency"), out frequency);
                BotData.ActionFrequency = frequency;
            }

            CurrentBotInfo.NextCardTickWait = AISystem.Instance.SecondsToTicks(2); // start at 2 seconds to match player mat animations
            
            // Subscribes to every event so OnAIEvent sees CARD_USED; Cleanup removes this
            // subscription and is the call to pair with construction.
            AIEventManager.Instance.RegisterForAllEvents(this);
        }

        public void Cleanup()
        {
            AIEventManager.Instance.UnRegisterForAllEvents(this);
        }

        /// <summary>
        /// Must run before TickBot, which reads CardLoadout for the tray, the special and energy
        /// checks.
        /// </summary>
        public void AddCards(AICardLoadout cardLoadout)
        {
            CardLoadout = cardLoadout;
        }

        /// <summary>
        /// Only CARD_USED is handled, and the cast assumes its Arg is an AIConfig_UseCard.
        /// </summary>
        public void OnAIEvent(AIEvent e)
        {
            if (e == null) return;

            switch(e.EventType)
            {
                case AIEvent.AIEventTypes.CARD_USED:
                    AIConfig_UseCard conf = (AIConfig_UseCard)e.Arg;
                    if(conf.Team != Team)
                    {
                        // Opponent plays feed the InitialCardWait gate in CanUpdate, and the wait
                        // is set to one second even when a longer wait was pending, so the bot
                        // answers sooner.
                        CurrentBotInfo.OpponentCardsPlayed++;
                        CurrentBotInfo.NextCardTickWait = AISystem.Instance.SecondsToTicks(1); // wait 1 second after seeing opponent card
                    }
                break;
            }
        }

        /// <summary>
        /// Rebuilds the snapshot from every agent in AISystem: ground agents are sorted into
        /// friendly or enemy units and buildings, per-side power is summed, an imminent threat is
        /// searched for and the next state is chosen. The spawn band is picked from BotState before
        /// it is overwritten, so it reflects the state from the previous call.
        /// </summary>
        private void UpdateBotState()
        {
            BotStates nextState = BotStates.Neutral;

            // Ratings and lists start empty each call so nothing from the previous tick is counted
            // twice.
            CurrentBotInfo.LeftOffensiveRating = CurrentBotInfo.RightOffensiveRating = 0;
            CurrentBotInfo.LeftDefensiveRating = CurrentBotInfo.RightDefensiveRating = 0;

            CurrentBotInfo.FriendlyUnits.Clear();
            CurrentBotInfo.FriendlyBuildings.Clear();

            CurrentBotInfo.EnemyUnits.Clear();
            CurrentBotInfo.EnemyBuildings.Clear();

            foreach (AIAgent a in AISystem.Instance.Agents.Values)
            {
                // Inactive agents and agents with the AIR move type are left out of both the
                // ratings and the lists.
                if (!a.Registers.Active) continue;
                
                // fliers don't count
                if (a.Registers.Data.MoveType == (int)GameplayCommon.MoveTypes.AIR)
                    continue;

                // edge case fix for the corridor between two towers, after core tower has been destroyed
                if ((int)Player.objective <= 2)
                {
                    // When the player's objective is 2 or below, agents with objective 4 are
                    // skipped, and so are agents within 5000 of x 9000 for which
                    // AIWorld.BeforeAllyTowers returns true for the other team (1 - Team).
                    if (a.Registers.Objective == 4)
                        continue;

                    if (System.Math.Abs(a.Registers.PosX - 9000) < 5000)
                    {
                        if (AIWorld.BeforeAllyTowers((1 - Team), a.Registers.PosX, a.Registers.PosY))
                            continue;
                    }
                }

                // Power is current health plus damage at curve 1; for example 800 health and 150
                // damage give 950.
                int power = a.Registers.Health + AgentUtility.GetDamageAtCurve(a.Registers.Data, 1);

                // Friendly power counts as offensive and enemy power as defensive, split at x 9000
                // into left and right; agents with the NEUTRAL move type go to the building lists
                // and the rest to the unit lists.
                if (AISystem.SlotToTeam(a.Registers.Slot) == Team)
                {
                    if (a.Registers.PosX < 9000)
                    {
                        CurrentBotInfo.LeftOffensiveRating += power;
                    }
                    else
                    {
                        CurrentBotInfo.RightOffensiveRating += power;
                    }

                    if(a.Registers.Data.MoveType == (int)GameplayCommon.MoveTypes.NEUTRAL)
                        CurrentBotInfo.FriendlyBuildings.Add(a.Registers);
                    else
                        CurrentBotInfo.FriendlyUnits.Add(a.Registers);
                }
                else
                {
                    if (a.Registers.PosX < 9000)
                    {
                        CurrentBotInfo.LeftDefensiveRating += power;
                    }
                    else
                    {
                        CurrentBotInfo.RightDefensiveRating += power;
                    }

                    if (a.Registers.Data.MoveType == (int)GameplayCommon.MoveTypes.NEUTRAL)
                        CurrentBotInfo.EnemyBuildings.Add(a.Registers);
                    else
                        CurrentBotInfo.EnemyUnits.Add(a.Registers);
                }
            }

            // Enemy units are searched first, and enemy buildings only when no unit qualifies.
            CurrentBotInfo.ImminentThreat = FindImminentThreat(CurrentBotInfo.EnemyUnits);
            if(CurrentBotInfo.ImminentThreat == null)
                CurrentBotInfo.ImminentThreat = FindImminentThreat(CurrentBotInfo.EnemyBuildings);

            // Priority is threat, then attacking, then defending, else neutral. Attacking needs
            // some friendly power on a side that exceeds the enemy's there, such as left 1500
            // against 1000; defending needs enemy power above friendly power on either side.
            if (CurrentBotInfo.ImminentThreat != null)
            {
                nextState = BotStates.RepelThreat;
            }
            else if ((CurrentBotInfo.LeftOffensiveRating > 0 && CurrentBotInfo.LeftDefensiveRating < CurrentBotInfo.LeftOffensiveRating) ||
                     (CurrentBotInfo.RightOffensiveRating > 0 && CurrentBotInfo.RightDefensiveRating < CurrentBotInfo.RightOffensiveRating))
            {
                nextState = BotStates.Attacking;
            }
            else if ((CurrentBotInfo.LeftDefensiveRating > CurrentBotInfo.LeftOffensiveRating) ||
                     (CurrentBotInfo.RightDefensiveRating > CurrentBotInfo.RightOffensiveRating))
            {
                nextState = BotStates.Defending;
            }

            // Bands by previous state: RepelThreat and Defending both use 20998 to 25998, Neutral
            // uses 25998 to 31998, and Attacking ends at 20998 and starts at 10000 or 16000.
            if(CurrentBotInfo.BotState == BotStates.RepelThreat)
            {
                CurrentBotInfo.ZoneMinY = ZONE_2_MIN_Y;
                CurrentBotInfo.ZoneMaxY = ZONE_2_MAX_Y;
            }
            else if(CurrentBotInfo.BotState == BotStates.Attacking)
            {
                // A player objective above 0 opens the attack band down to ZONE_0_MIN_Y.
                if((int)Player.objective > 0)
                {
                    CurrentBotInfo.ZoneMinY = ZONE_0_MIN_Y; // attack river lane
                    CurrentBotInfo.ZoneMaxY = ZONE_1_MAX_Y;
                }
                else
                {
                    CurrentBotInfo.ZoneMinY = ZONE_1_MIN_Y; // allow bridge spawns
                    CurrentBotInfo.ZoneMaxY = ZONE_1_MAX_Y;
                }
            }
            else if(CurrentBotInfo.BotState == BotStates.Defending)
            {
                CurrentBotInfo.ZoneMinY = ZONE_1_MAX_Y;
                CurrentBotInfo.ZoneMaxY = ZONE_2_MAX_Y;
            }
            else if (CurrentBotInfo.BotState == BotStates.Neutral)
            {
                CurrentBotInfo.ZoneMinY = ZONE_2_MAX_Y;
                CurrentBotInfo.ZoneMaxY = ZONE_3_MAX_Y;
            }

            // Stored last, after the band above has already been chosen from the old state.
            CurrentBotInfo.BotState = nextState;
        }

        /// <summary>
        /// Returns false only when the target belongs to another slot, is not stationary and the
        /// card's first agent has a TargetType lower than the target's MoveType; a null card or a
        /// card with no agents accepts every target.
        /// </summary>
        private bool ValidTargetForCard(AICardData cardToPlay, AIRegisters target)
        {
            if(target.Slot != Slot && target.Data.Stationary == 0 && cardToPlay != null)
            {
                var cardAgents = cardToPlay.GetAgentDatas();
                if (cardAgents.Count > 0 && cardAgents[0].TargetType < target.Data.MoveType)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the healthiest target that is close, meaning past ZONE_1_MIN_Y in y or within
        /// its effective damage range of y 25000. Example: at y 15000 with range 11 the distance is
        /// 10000, which 11 * 1000 = 11000 covers. Targets at 0 health or less are never picked, and
        /// an empty list gives null.
        /// </summary>
        private AIRegisters FindImminentThreat(List<AIRegisters> possibleTargets)
        {
            if (possibleTargets.Count > 0)
            {
                AIRegisters potentialTarget = null;
                int strongestEnemy = 0;
                for (int i = 0; i < possibleTargets.Count; i++)
                {
                    bool isClose = possibleTargets[i].PosY > ZONE_1_MIN_Y;
                    if (!isClose)
                    {
                        int distToC = 25000-possibleTargets[i].PosY;
                        isClose = (distToC <= possibleTargets[i].GetEffectiveDamageRange() * 1000);
                    }

                    if (isClose && possibleTargets[i].Health > strongestEnemy)
                    {
                        potentialTarget = possibleTargets[i];
                        strongestEnemy = possibleTargets[i].Health;
                    }
                }
                return potentialTarget;
            }
            return null;
        }

        private AIRegisters PickWeakest(List<AIRegisters> possibleTargets, bool pct = false)
        {
            // Looked up once so every target in the loop is checked against the same card at
            // CardToPlayIndex.
            AICardData cardToPlay = CardLoadout.GetCardFromTray(CurrentBotInfo.CardToPlayIndex);

            if (possibleTargets.Count > 0)
            {
                AIRegisters potentialTarget = null;
                int weakestEnemy = int.MaxValue;
                for (int i = 0; i < possibleTargets.Count; i++)
                {
                    if (!ValidTargetForCard(cardToPlay, possibleTargets[i])) continue;

                    int hp = possibleTargets[i].Health;
                    // With pct the share of the data Health is compared instead, in percent: 300
                    // of 1200 gives 25. Ties keep the earliest target.
                    if (pct)
                        hp = (int)((SafeInt)(possibleTargets[i].Health * 100) / possibleTargets[i].Data.Health);

                    if (hp < weakestEnemy)
                    {
                        potentialTarget = possibleTargets[i];
                        weakestEnemy = hp;
                    }
                }
                return potentialTarget;
            }
            return null;
        }

        /// <summary>
        /// Returns the valid target with the highest health, ties going to the earliest; targets at
        /// 0 health or below are never chosen because the running best starts at 0.
        /// </summary>
        private AIRegisters PickStrongest(List<AIRegisters> possibleTargets)
        {
            AICardData cardToPlay = CardLoadout.GetCardFromTray(CurrentBotInfo.CardToPlayIndex);

            if (possibleTargets.Count > 0)
            {
                AIRegisters potentialTarget = null;
                int strongestEnemy = 0;
                for (int i = 0; i < possibleTargets.Count; i++)
                {
                    if (!ValidTargetForCard(cardToPlay, possibleTargets[i])) continue;

                    int hp = possibleTargets[i].Health;

                    if (possibleTargets[i].Health > strongestEnemy)
                    {
                        potentialTarget = possibleTargets[i];
                        strongestEnemy = hp;
                    }
                }
                return potentialTarget;
            }
            return null;
        }

        private AIRegisters PickClosest(List<AIRegisters> possibleTargets, AIRegisters reg)
        {
            AICardData cardToPlay = CardLoadout.GetCardFromTray(CurrentBotInfo.CardToPlayIndex);

            if (possibleTargets.Count > 0)
            {
                AIRegisters potentialTarget = null;
                int closestDist = int.MaxValue;
                for (int i = 0; i < possibleTargets.Count; i++)
                {
                    if (!ValidTargetForCard(cardToPlay, possibleTargets[i])) continue;

                    // Only horizontal distance is compared; y is ignored.
                    int dist = System.Math.Abs(reg.PosX - possibleTargets[i].PosX);

                    if (dist < closestDist)
                    {
                        potentialTarget = possibleTargets[i];
                        closestDist = dist;
                    }
                }
                return potentialTarget;
            }
            return null;
        }

        /// <summary>
        /// Fills the play position in milliunits and returns whether one was found, false when no
        /// card is chosen. Spells first look for a killable enemy building, RepelThreat then places
        /// near the threat, and every other case goes to GetCardPlayPosFromAction.
        /// </summary>
        private bool GetCardPlayPos(out int posX, out int posY)
        {
            posX = posY = 0;

            if (CurrentBotInfo.CardToPlayIndex >= 0)
            {
                AICardData cardToPlay = CardLoadout.GetCardFromTray(CurrentBotInfo.CardToPlayIndex);

                // A spell is cast on the first enemy building with objective above 0 whose health
                // is below twice the first agent's damage at curve 1; for example damage 400 hits
                // a building at 700 health because 800 > 700.
                if (cardToPlay.Model.CardType == (int)GameplayCommon.CardTypes.SPELL)
                {
                    for (int i = 0; i < CurrentBotInfo.EnemyBuildings.Count; i++)
                    {
                        AIRegisters reg = CurrentBotInfo.EnemyBuildings[i];
                        if(reg.Objective > 0)
                        {
                            var cardAgents = cardToPlay.GetAgentDatas();
                            if(cardAgents.Count > 0)
                            {
                                int dmg = AgentUtility.GetDamageAtCurve(cardAgents[0], 1);
                                if(dmg*2 > reg.Health)
                                {
                                    posX = reg.PosX;
                                    posY = reg.PosY;
                                    return true;
                                }
                            }
                        }
                    }
                }

                // ImminentThreat is non-null here because UpdateBotState sets RepelThreat only
                // when it found one. This branch is skipped for a card type of 1.
                if(CurrentBotInfo.BotState == BotStates.RepelThreat && cardToPlay.Model.CardType != 1)
                {
                    var oneCenter = CurrentBotInfo.ImminentThreat;
                    if (cardToPlay.Model.CardType == (int)GameplayCommon.CardTypes.SPELL)
                    {
                        posX = oneCenter.PosX;
                        posY = oneCenter.PosY;
                    }
                    else
                    {
                        // Non-spell cards go near x 9000, shifted by a seeded random amount toward
                        // the threat's side, and 4000 higher in y than the threat.
                        posX = 9000;
                        if (oneCenter.PosX < 9000)
                        {
                            posX -= AISystem.Instance.SeededRand.Next(2250);
                        }
                        else
                        {
                            posX += AISystem.Instance.SeededRand.Next(2250);
                        }

                        posY = oneCenter.PosY;
                        posY += 4000;
                    }
                    return true;
                }
                else
                {
                    return GetCardPlayPosFromAction(ref posX, ref posY);
                }
            }
            return false;
        }

        /// <summary>
        /// Places a card by the action its AIActions list assigns to the current state, then by
        /// role: drones near the centre, other cards at or around the chosen target, and
        /// friendly-side actions with no target into a lane inside the zone band. Returns false
        /// when no case applies.
        /// </summary>
        private bool GetCardPlayPosFromAction(ref int posX, ref int posY)
        {
            AIRegisters target = null;
            bool start = false;

            AICardData cardToPlay = CardLoadout.GetCardFromTray(CurrentBotInfo.CardToPlayIndex);

            // The state's integer picks the entry, clamped to the list's last index; a two-entry
            // list in RepelThreat (3) uses entry 1. Actions without a case here leave target null.
            switch ((BotActions)cardToPlay.Model.AIActions[AIMath.Clamp((int)CurrentBotInfo.BotState, 0, cardToPlay.Model.AIActions.Count-1)])
            {
                case BotActions.play_next_f_unit:
                    target = PickStrongest(CurrentBotInfo.FriendlyUnits);
                    start = true;
                break;
                // With any enemy unit on the board, this picks the friendly building horizontally
                // closest to the strongest enemy; otherwise the friendly building with the lowest
                // health percentage.
                case BotActions.play_next_f_tower:
                    target = PickStrongest(CurrentBotInfo.EnemyUnits);
                    if(target != null)
                        target = PickClosest(CurrentBotInfo.FriendlyBuildings, target);
                    else
                        target = PickWeakest(CurrentBotInfo.FriendlyBuildings, true);
                    start = true;
                break;
                case BotActions.play_next_e_unit:
                    // either attack units or hit towers, if closeby
                    target = PickStrongest(CurrentBotInfo.EnemyUnits);
                    if (target == null && CurrentBotInfo.EnemyUnits.Count > 0)
                    {
                        target = PickStrongest(CurrentBotInfo.EnemyUnits);
                    }
                    if (target == null && CurrentBotInfo.EnemyBuildings.Count > 0)
                    {
                        target = PickWeakest(CurrentBotInfo.EnemyBuildings);
                    }
                break;
                case BotActions.play_next_e_tower:
                    target = PickWeakest(CurrentBotInfo.EnemyBuildings);
                break;
                // Places at ZONE_1_MAX_Y in the lane nearest x 0 when the left side holds more
                // enemy power, else the lane nearest 18000, and returns before any role handling
                // below.
                case BotActions.play_bridge:
                    if (CurrentBotInfo.LeftDefensiveRating > CurrentBotInfo.RightDefensiveRating)
                    {
                        posX = AIWorld.GetClosestCenterLaneXOffset(0);
                        posY = ZONE_1_MAX_Y;
                    }
                    else
                    {
                        posX = AIWorld.GetClosestCenterLaneXOffset(18000);
                        posY = ZONE_1_MAX_Y;
                    }
                    return true;
            }

            // Drone cards centre on x 9000 with a random shift toward the target's side when there
            // is a target; cards that also have role 2 use y 32000, the rest a random y inside
            // zone 2.
            if(cardToPlay.Model.AIRoles.Contains((int)GameplayCommon.BotAIRoles.DRONE))
            {
                posX = 9000; // server constant
                if(target != null)
                {
                    if(target.PosX < 9000)
                    {
                        posX -= AISystem.Instance.SeededRand.Next(2250);
                    }
                    else
                    {
                        posX += AISystem.Instance.SeededRand.Next(2250);
                    }
                }
                if (cardToPlay.Model.AIRoles.Contains(2))
                {
                    posY = 32000;
                }
                else
                {
                    posY = AISystem.Instance.SeededRand.Next(ZONE_2_MIN_Y, ZONE_2_MAX_Y);
                }
                return true;
            }
            else if (target != null)
            {
                // Spells land exactly on the target; other cards get a lane-based x and a y
                // clamped into the zone band.
                if (cardToPlay.Model.CardType == (int)GameplayCommon.CardTypes.SPELL)
                {
                    posX = target.PosX;
                    posY = target.PosY;
                }
                else
                {
                    // see if we can outflank to catch the princess
                    if (target.Objective == 4)
                    {
                        // For an objective-4 target the x moves by up to 9000 to the left when the
                        // left side's power margin is smaller than the right's, otherwise to the
                        // right.
                        if (CurrentBotInfo.LeftOffensiveRating - CurrentBotInfo.LeftDefensiveRating <
                            CurrentBotInfo.RightOffensiveRating - CurrentBotInfo.RightDefensiveRating)
                        {
                            posX = target.PosX - AISystem.Instance.SeededRand.Next(0, 9000);
                        }
                        else
                        {
                            posX = target.PosX + AISystem.Instance.SeededRand.Next(0, 9000);
                        }
                    }
                    else
                    {
                        // Other targets use the lane x nearest the target plus a random offset.
                        posX = AIWorld.GetClosestCenterLaneXOffset(target.PosX);
                        posX += AISystem.Instance.SeededRand.Next(-2250, 2250);
                    }

                    // Example: a target at y 30000 with the band 16000 to 20998 gives 20998.
                    posY = System.Math.Min(System.Math.Max(target.PosY, CurrentBotInfo.ZoneMinY), CurrentBotInfo.ZoneMaxY);
                }
                return true;
            }
            else if(start)
            {
                // With no target, a friendly-side action still places a card: the lane follows the
                // weakest enemy unit's side if one exists, else the side with the bigger power
                // margin, and y is random within the band.
                AIRegisters pt = PickWeakest(CurrentBotInfo.EnemyUnits);
                
                if (pt != null)
                {
                    if (pt.PosX < 9000)
                    {
                        posX = AIWorld.GetClosestCenterLaneXOffset(0);
                    }
                    else
                    {
                        posX = AIWorld.GetClosestCenterLaneXOffset(18000);
                    }
                }
                else if (CurrentBotInfo.LeftOffensiveRating - CurrentBotInfo.LeftDefensiveRating >
                        CurrentBotInfo.RightOffensiveRating - CurrentBotInfo.RightDefensiveRating)
                {
                    posX = AIWorld.GetClosestCenterLaneXOffset(0);
                }
                else
                {
                    posX = AIWorld.GetClosestCenterLaneXOffset(18000);
                }

                posX += AISystem.Instance.SeededRand.Next(-2250, 2250);
                posY = CurrentBotInfo.ZoneMinY + (AISystem.Instance.SeededRand.Next(0, CurrentBotInfo.ZoneMaxY-CurrentBotInfo.ZoneMinY));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Filters the tray by state and board, then chooses among the remaining cards: the most
        /// expensive when repelling a threat (affordable cards only) or when there are no enemy
        /// units, otherwise a seeded random one. Returns -1 when nothing qualifies outside
        /// RepelThreat.
        /// </summary>
        private int FindCardIndexFromTray()
        {
            int cardToPlay = -1;
            List<int> availableCards = new List<int>();

            int energy = AISystem.Instance.GetAvailableEnergy(Slot);

            for(int i = 0; i < CardLoadout.Tray.Length; i++)
            {
                AICardData cardData = CardLoadout.GetCardFromTray(i);
                if (cardData == null) continue;

                // In RepelThreat a card must be able to hit the threat; in Attacking, drone cards
                // are left out.
                if (CurrentBotInfo.BotState == BotStates.RepelThreat)
                {
                    if (!ValidTargetForCard(cardData, CurrentBotInfo.ImminentThreat))
                        continue;
                }
                else if(CurrentBotInfo.BotState == BotStates.Attacking)
                {
                    if (cardData.Model.AIRoles.Contains((int)GameplayCommon.BotAIRoles.DRONE))
                        continue;
                }

                // Spells are held back until more than 3 enemy units are on the board.
                if (cardData.Model.CardType == (int)GameplayCommon.CardTypes.SPELL)
                {
                    if(CurrentBotInfo.EnemyUnits.Count <= 3)
                        continue;
                }

                // Cards with role 1 are skipped while the bot has no friendly power on the board.
                if ((CurrentBotInfo.LeftOffensiveRating + CurrentBotInfo.RightOffensiveRating <= 0)
                    && cardData.Model.AIRoles.Contains(1))
                    continue;

                availableCards.Add(i);
            }

            if(availableCards.Count <= 0)
            {
                if (CurrentBotInfo.BotState == BotStates.RepelThreat)
                {
                    cardToPlay = AISystem.Instance.SeededRand.Next(0, CardLoadout.Tray.Length-1); // get a random card from your hand if you can't react
                }
            }
            else
            {
                if (CurrentBotInfo.BotState == BotStates.RepelThreat
                    || CurrentBotInfo.EnemyUnits.Count == 0)
                {
                    cardToPlay = -1;
                    int mostExpensive = 0;
                    for (int i = 0; i < availableCards.Count; i++)
                    {
                        AICardData cardData = CardLoadout.GetCardFromTray(availableCards[i]);
                        if (cardData == null) continue;

                        if(CurrentBotInfo.BotState == BotStates.RepelThreat)
                        {
                            // Unaffordable cards are passed over under a threat; if none is
                            // affordable, cardToPlay stays -1 and the random pick below applies.
                            if(!CardLoadout.CanUseCard(availableCards[i], AISystem.Instance.GetAvailableEnergy(Slot)))
                            {
                                continue; // logic below gets confused, if the card isn't playable
                            }
                        }

                        if ((int)cardData.Model.Cost > mostExpensive)
                        {
                            cardToPlay = availableCards[i];
                            mostExpensive = (int)cardData.Model.Cost;
                        }
                    }
                }

                if(cardToPlay < 0)
                    cardToPlay = availableCards[AISystem.Instance.SeededRand.Next(0, availableCards.Count-1)];
            }

            return cardToPlay;
        }

        /// <summary>
        /// Decides whether this tick may play a card. Past the two early exits every check runs
        /// even after one fails, so TicksSinceLastAction and NextCardTickWait keep advancing on
        /// each ticking call.
        /// </summary>
        bool CanUpdate()
        {
            if (!AISystem.Instance.ShouldTick) return false;

            if(SandboxAISystemHelper.BotInactive)
                return false;

            bool shouldUpdate = true;

            // No action until the opponent has played InitialCardWait cards, as counted by
            // OnAIEvent.
            if (CurrentBotInfo.OpponentCardsPlayed < BotData.InitialCardWait)
                shouldUpdate = false;

            // With ActionFrequency 2, for example, the bot waits until TicksSinceLastAction
            // converts to at least 2 seconds since its last play.
            if (BotData.ActionFrequency > 0 && AISystem.Instance.TicksToSeconds(CurrentBotInfo.TicksSinceLastAction) < BotData.ActionFrequency)
            {
                CurrentBotInfo.TicksSinceLastAction += 1;
                shouldUpdate = false;
            }

            if(CurrentBotInfo.ImminentThreat != null)
            {
                CurrentBotInfo.NextCardTickWait = System.Math.Min(CurrentBotInfo.NextCardTickWait, AISystem.Instance.SecondsToTicks(1)); // wait only 1 second if there is threat
            }

            // Decremented once per call, so a wait of SecondsToTicks(1) blocks that many calls.
            if(CurrentBotInfo.NextCardTickWait > 0)
            {
                CurrentBotInfo.NextCardTickWait -= 1;
                shouldUpdate = false;
            }

            return shouldUpdate;
        }

        /// <summary>
        /// Per-tick entry point: gates on CanUpdate, may fire the special once, refreshes the
        /// snapshot, keeps or chooses a card, waits for energy, then converts the position and
        /// queues the play.
        /// </summary>
        public void TickBot()
        {
            if (!CanUpdate()) return;

            // The special needs at least 3 friendly and 3 enemy units, counted in the previous
            // tick's snapshot because UpdateBotState runs after this block.
            if (CardLoadout.Special != null && CurrentBotInfo.SpecialAvailable &&
                CurrentBotInfo.FriendlyUnits.Count >= 3 && CurrentBotInfo.EnemyUnits.Count >= 3 &&
                AISystem.Instance.SpecialIsAvailable(Slot))
            {
                // The special's position comes from AIWorld.OverrideSnap with the card's SpawnAt,
                // not from any target.
                IntVector2 pt = AIWorld.OverrideSnap(new IntVector2(), CardLoadout.Special.Model.SpawnAt);
                pt *= 1000; // convert to milliunits

                UseCardAISystemCommand specialCmd = new UseCardAISystemCommand(
                                      Slot,
                                      CardLoadout.Special.Level,
                                      CardLoadout.Special.Model.ID,
                                      AISystem.Instance.TotalTicks,
                                      0,
                                      pt.X,
                                      pt.Y,
                                     AISystem.Instance);

                AISystem.Instance.AddAISystemCommand(specialCmd);
                CurrentBotInfo.SpecialAvailable = false;
            }

            UpdateBotState();

            // A chosen card is kept across ticks, and a new one is only searched for when the
            // index is -1.
            if (CurrentBotInfo.CardToPlayIndex < 0)
            {
                CurrentBotInfo.CardToPlayIndex = FindCardIndexFromTray();

                if (CurrentBotInfo.CardToPlayIndex < 0)
                    return;
            }

            // The tray slot may have emptied since the choice, so the index is reset and a new
            // card is chosen next tick.
            AICardData cardData = CardLoadout.GetCardFromTray(CurrentBotInfo.CardToPlayIndex);
            if (cardData == null)
            {
                CurrentBotInfo.CardToPlayIndex = -1;
                return;
            }

            // Without enough energy the bot waits and keeps the card, unless one side is badly
            // outmatched or a threat exists.
            if (!CardLoadout.CanUseCard(CurrentBotInfo.CardToPlayIndex, AISystem.Instance.GetAvailableEnergy(Slot)))
            {
                // Halves use integer division: left offense 400 against left defense 1000 is below
                // 500, so the card is dropped.
                if(CurrentBotInfo.LeftOffensiveRating < CurrentBotInfo.LeftDefensiveRating/2
                    || CurrentBotInfo.RightOffensiveRating < CurrentBotInfo.RightDefensiveRating/2)
                {
                    CurrentBotInfo.CardToPlayIndex = -1; // card is super unbalanced -- discard and wait for a better one
                }
                if(CurrentBotInfo.ImminentThreat != null)
                {
                    CurrentBotInfo.CardToPlayIndex = -1; // repeatedly draw the card until you have the correct energy
                }
                return;
            }

            // hold on to the very big numbers for the drones unless you are under attack
            if (!cardData.Model.AIRoles.Contains((int)GameplayCommon.BotAIRoles.DRONE)
                && AISystem.Instance.GetAvailableEnergy(Slot) < 9
                && CurrentBotInfo.EnemyUnits.Count == 0)
            {
                // Only non-drone cards reach this, when energy is below 9 and no enemy unit is on
                // the board.
                CurrentBotInfo.CardToPlayIndex = -1;
                CurrentBotInfo.NextCardTickWait = AISystem.Instance.SecondsToTicks(5); // wait extra if you have saved for drones and the field is empty
                return;
            }

            int posX, posY;
            if (GetCardPlayPos(out posX, out posY))
            {
                // Positions are worked out in milliunits; dividing by 1000 gives whole cells for
                // snapping and jitter, so 9432 becomes 9.
                posX /= 1000;
                posY /= 1000;

                // convert position to safe spawnable area for all spell cards
                if (cardData.Model.CardType != (int)GameplayCommon.CardTypes.SPELL)
                {
                    // Non-spell cards are moved into a spawnable area for this slot, card type and
                    // objective; spells keep their spot.
                    IntVector2 spawnPos = AIWorld.Instance.SnapInSpawnableArea(posX, posY, Slot, cardData.Model.CardType,
                                                                (int)Player.objective, false);
                    posX = spawnPos.X;
                    posY = spawnPos.Y;
                }
                else
                {
                    // Without a threat a spell is nudged by a small random x, and its y shift has
                    // a sign that depends on the team.
                    if (CurrentBotInfo.ImminentThreat == null)
                    {
                        posX += AISystem.Instance.SeededRand.Next(-2, 2);
                        if (Team == 1)
                            posY += AISystem.Instance.SeededRand.Next(1, 4);
                        else
                            posY -= AISystem.Instance.SeededRand.Next(1, 4);
                    }
                }

                // Back to milliunits at the cell's centre: cell 9 gives 9500.
                posX = posX * 1000 + 500;
                posY = posY * 1000 + 500;

                // The position goes through AISystem's inverse mapping before it is put into the
                // command.
                posX = AISystem.GetInverseX(posX);
                posY = AISystem.GetInverseY(posY);

                int timestamp = AISystem.Instance.TotalTicks;

                UseCardAISystemCommand cmd = new UseCardAISystemCommand(
                                      Slot,
                                      cardData.Level,
                                      cardData.Model.ID,
                                      timestamp,
                                      0,
                                      posX,
                                      posY,
                                      AISystem.Instance);

                AISystem.Instance.AddAISystemCommand(cmd);
                // The card is marked used by ID and the tray is refilled, then the choice and
                // timers reset so the next play waits at least one second.
                CardLoadout.UseCard(cardData.Model.ID);
                CardLoadout.LoadCard();

                CurrentBotInfo.CardToPlayIndex = -1;
                CurrentBotInfo.TicksSinceLastAction = 0;
                CurrentBotInfo.NextCardTickWait = AISystem.Instance.SecondsToTicks(1); // mimic player mat play speed
            }
        }
    };
}
