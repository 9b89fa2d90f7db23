/*
 * Gathers what a spawn needs: agent data, spawn positions, level and delays. The first constructor
 * reads one of four sets of spawn fields from the parent's data according to the program state,
 * while the second takes units, layout and counts from a card model at a given level. Both map
 * unit IDs to entries of the game data provider's unit dictionary, place positions around the
 * parent's position and slot, and build the agents with AgentData.CreateMultiplesOfAgents.
 */
namespace BELNEZA.Simulation
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using BELNEZA.Keystone;
    
    // For meh data passing
    [Serializable]
    public class AIConfig_Spawn
    {
        /// <summary>
        /// The spawning agent; its position and slot anchor the layout.
        /// </summary>
        public AIRegisters Parent;
        
        /// <summary>
        /// Set only by the first constructor, from the parent's SpawnFrameOffset.
        /// </summary>
        public int SpawnInterval;
        public int ActDelay;
        public int DeployDelay;
        public bool LinkAgents;

        public List<AgentData> AgentDatas = new List<AgentData>();
        public List<IntVector2> SpawnLayout = new List<IntVector2>();
        public Dictionary<string, int> SpawnModifier = new Dictionary<string, int>();

        public AIConfig_Spawn(AIRegisters parent, int state, bool linkAgents = false)
        {
            this.Parent = parent;
            this.SpawnInterval = (int)this.Parent.Data.SpawnFrameOffset;

            // ids collects the dictionary's string entries for the unit IDs; counts collects the
            // spawn counts.
            List<string> ids = new List<string>();
            List<int> counts = new List<int>();

            int level = (int) parent.Data.Level;
            switch ((AIAgent.ProgramStates) state)
            {
                case AIAgent.ProgramStates.SPAWN:
                // Preparation shares the on-spawn fields with the spawn state.
                case AIAgent.ProgramStates.PREPARATION:
                    for (int i = 0; i < this.Parent.Data.SpawnOnSpawnUnitID.Count; ++i)
                    {
                        // Unit IDs missing from the dictionary are skipped.
                        if (AISystem.Instance.GameDataProvider.GetUnitJSONDictionary().ContainsKey(this.Parent.Data.SpawnOnSpawnUnitID[i]))
                        {
                            ids.Add(AISystem.Instance.GameDataProvider.GetUnitJSONDictionary()[this.Parent.Data.SpawnOnSpawnUnitID[i]]);
                        }
                    }
                    this.SpawnLayout = AISystem.Instance.GetLayout(this.Parent.Data.SpawnOnSpawnLayout, this.Parent.PosX, this.Parent.PosY, this.Parent.Slot);
                    counts.AddRange(this.Parent.Data.SpawnOnSpawnCount);
                    // An offset of -1 forces level 1; otherwise the offset is added to the
                    // parent's level, so level 5 with offset 2 gives level 7.
                    level = this.Parent.Data.SpawnOnSpawnLevelOffset == -1 ? 1 : this.Parent.Data.SpawnOnSpawnLevelOffset.GetValue() + level;
                    this.ActDelay = (int)parent.Data.SpawnOnSpawnActDelay;
                    // The delay is divided by 33 with FInt fixed-point math and converted to an
                    // int; 66 gives 2.
                    this.DeployDelay = ((FInt) parent.Data.SpawnOnSpawnDeployDelay / (FInt) 33).IntValue;
                    break;
                case AIAgent.ProgramStates.DEATH:
                    for (int i = 0; i < this.Parent.Data.SpawnOnDeathUnitID.Count; ++i)
                    {
                        if (AISystem.Instance.GameDataProvider.GetUnitJSONDictionary().ContainsKey(this.Parent.Data.SpawnOnDeathUnitID[i]))
                        {
                            ids.Add(AISystem.Instance.GameDataProvider.GetUnitJSONDictionary()[this.Parent.Data.SpawnOnDeathUnitID[i]]);
                        }
                    }
                    this.SpawnLayout = AISystem.Instance.GetLayout(this.Parent.Data.SpawnOnDeathLayout, this.Parent.PosX, this.Parent.PosY, this.Parent.Slot);
                    counts.AddRange(this.Parent.Data.SpawnOnDeathCount);
                    level = this.Parent.Data.SpawnOnDeathLevelOffset == -1 ? 1 : this.Parent.Data.SpawnOnDeathLevelOffset.GetValue() + level;
                    this.ActDelay = (int)parent.Data.SpawnOnDeathActDelay;
                    this.DeployDelay = ((FInt) parent.Data.SpawnOnDeathDeployDelay / (FInt) 33).IntValue;
                    break;
                case AIAgent.ProgramStates.CUSTOM:
                    for (int i = 0; i < this.Parent.Data.SpawnCustomUnitID.Count; ++i)
                    {
                        if (AISystem.Instance.GameDataProvider.GetUnitJSONDictionary().ContainsKey(this.Parent.Data.SpawnCustomUnitID[i]))
                        {
                            ids.Add(AISystem.Instance.GameDataProvider.GetUnitJSONDictionary()[this.Parent.Data.SpawnCustomUnitID[i]]);
                        }
                    }
                    this.SpawnLayout = AISystem.Instance.GetLayout(this.Parent.Data.SpawnCustomLayout, this.Parent.PosX, this.Parent.PosY, this.Parent.Slot);
                    counts.AddRange(this.Parent.Data.SpawnCustomCount);
                    level = this.Parent.Data.SpawnCustomLevelOffset == -1 ? 1 : this.Parent.Data.SpawnCustomLevelOffset.GetValue() + level;
                    this.ActDelay = (int)parent.Data.SpawnCustomActDelay;
                    this.DeployDelay = ((FInt) parent.Data.SpawnCustomDeployDelay / (FInt) 33).IntValue;
                    break;
                // Every other state, act included, uses the plain spawn fields.
                default:
                    for (int i = 0; i < this.Parent.Data.SpawnUnitID.Count; ++i)
                    {
                        if (AISystem.Instance.GameDataProvider.GetUnitJSONDictionary().ContainsKey(this.Parent.Data.SpawnUnitID[i]))
                        {
                            ids.Add(AISystem.Instance.GameDataProvider.GetUnitJSONDictionary()[this.Parent.Data.SpawnUnitID[i]]);
                        }
                    }
                    this.SpawnLayout = AISystem.Instance.GetLayout(this.Parent.Data.SpawnLayout, this.Parent.PosX, this.Parent.PosY, this.Parent.Slot);
                    counts.AddRange(this.Parent.Data.SpawnCount);
                    level = this.Parent.Data.SpawnLevelOffset == -1 ? 1 : this.Parent.Data.SpawnLevelOffset.GetValue() + level;
                    this.ActDelay = (int)parent.Data.SpawnActDelay;
                    this.DeployDelay = ((FInt) parent.Data.SpawnDeployDelay / (FInt) 33).IntValue;
                    break;
            }

            this.LinkAgents = linkAgents;
            // The parent's card ID is passed along with the chosen level, entries and counts.
            this.AgentDatas = AgentData.CreateMultiplesOfAgents(this.Parent.Data.CardID, level, ids, counts);
        }
        
        /// <summary>
        /// Builds a spawn straight from a card at the caller's level; SpawnInterval, ActDelay and
        /// DeployDelay stay 0 and LinkAgents stays false.
        /// </summary>
        public AIConfig_Spawn(AIRegisters parent, int level, AICardData cardData)
        {
            this.Parent = parent;
            List<string> ids = new List<string>();
            List<int> counts = new List<int>();
            for (int i = 0; i < cardData.Model.Unit.Count; ++i)
            {
                if (AISystem.Instance.GameDataProvider.GetUnitJSONDictionary().ContainsKey(cardData.Model.Unit[i]))
                {
                    ids.Add(AISystem.Instance.GameDataProvider.GetUnitJSONDictionary()[cardData.Model.Unit[i]]);
                }
            }

            // The card model's layout is placed around the parent's position and slot.
            this.SpawnLayout = AISystem.Instance.GetLayout(cardData.Model.Layout, this.Parent.PosX, this.Parent.PosY, this.Parent.Slot);
            counts.AddRange(cardData.Model.SummonCount);
            this.AgentDatas = AgentData.CreateMultiplesOfAgents(cardData.Model.ID, level, ids, counts);
        }
    }
}
