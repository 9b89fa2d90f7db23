/*
 * Holds one simulated agent: its state lives in AIRegisters, and it runs an AIProgram selected by
 * a ProgramStates value. ChangeProgram clears delays, stores the state as ProgramIndex and reloads
 * the program from the registers. The constructor applies the data first and then starts in SPAWN
 * or DEPLOY. Each Execute call runs the program unless the registers are marked destroyed, runs
 * passives while in ACT, and sets Registers.Ready after FRAME_DELAY calls. A delay given to
 * AddActDelay is held until the agent enters ACT and is then turned into an interrupt.
 */
using UnityEngine;
using Newtonsoft.Json ;

namespace BELNEZA.Simulation
{
    [System.Serializable]
    public class AIAgent
    {
        /// <summary>
        /// These numeric values are stored as Registers.ProgramIndex. The *_STATE constants below
        /// repeat the first five.
        /// </summary>
        public enum ProgramStates
        {
            DEPLOY = 0,
            SPAWN,
            ACT,
            DEATH,
            CUSTOM,
            PREPARATION,
            DESTROYED,
        }

        /// <summary>
        /// Events a program sends with EVENT; each is the AIEvent.AIEventTypes number it posts.
        /// </summary>
        public enum Events
        {
            ONDEPLOY = (int)AIEvent.AIEventTypes.DEPLOY,
            ONSPAWN = (int)AIEvent.AIEventTypes.SPAWN,
            ONDEATH = (int)AIEvent.AIEventTypes.DEATH,
            ONIDLE = (int)AIEvent.AIEventTypes.IDLE,
            ONSPELLIMPACT = (int)AIEvent.AIEventTypes.HIT,
            ONDEATH_DAMAGE = (int)AIEvent.AIEventTypes.DEATH_DAMAGE,
            ONSPAWN_DAMAGE = (int)AIEvent.AIEventTypes.SPAWN_DAMAGE,
        }

        /// <summary>
        /// When a SPAWN command runs. Each value is the AIData objective, and so the ProgramStates
        /// spawn list, that the spawn commands map it to.
        /// </summary>
        public enum SpawnTrigger
        {
            ON_SPAWN = AIData.OBJECTIVE_AGGRO,
            ON_ACT = AIData.OBJECTIVE_MOVE,
            IF_DEAD = AIData.OBJECTIVE_DEFEND,
            LINKED_SPAWNER = AIData.OBJECTIVE_SPAWNER,
        }

        /// <summary>
        /// ON_DEATH has the same underlying objective as SpawnTrigger.IF_DEAD.
        /// </summary>
        public enum SpawnLinkTrigger
        {
            ON_DEATH = AIData.OBJECTIVE_DEFEND,
        }

        /// <summary>
        /// AgentData.TransformationSchedule: the program state whose damage carries the
        /// transformation; 0 means none.
        /// </summary>
        public enum Transformations
        {
            ON_SPAWN = (int)ProgramStates.SPAWN,
            ON_ATTACK = (int)ProgramStates.ACT,
            ON_DEATH = (int)ProgramStates.DEATH,
        }

        public const int AISTATE_SLEEP = 0;
        public const int AISTATE_ACTIVE = 1;

        /// <summary>
        /// Integer copies of ProgramStates DEPLOY to CUSTOM (0 to 4).
        /// </summary>
        public const int DEPLOY_STATE = 0;
        public const int SPAWN_STATE = 1;
        public const int ACT_STATE = 2;
        public const int DEATH_STATE = 3;
        public const int CUSTOM_STATE = 4;

        /// <summary>
        /// The agent's index within the batch it was created in; the factory sets it.
        /// </summary>
        public int HordeIndex;

        /// <summary>
        /// Not serialized, so an agent made through the parameterless constructor has no program
        /// until one is assigned. Execute checks for null.
        /// </summary>
        [System.NonSerialized]
        public AIProgram AIProg;
        public AIRegisters Registers;

        // Delay the execution by a frame to make sure everything has been called
        bool _waiting = false;
        /// <summary>
        /// Counts Execute calls until it reaches FRAME_DELAY, then stops.
        /// </summary>
        int _delayCounter = 0;
        /// <summary>
        /// Pending delay, applied and reset the next time ACT is entered.
        /// </summary>
        int _actDelay = 0;

        const int FRAME_DELAY = 1;

        public string UseCardID = string.Empty; 

        //This is for AutoDeserializing
        public AIAgent()
        {
        }

        /// <summary>
        /// Registers must be filled before ChangeProgram, because AIProg.Load reads them.
        /// </summary>
        public AIAgent(int x, int y, int slot, AgentData data, bool spawned = false)
        {
            Registers = new AIRegisters();
            AIProg = new AIProgram();

            // Apply the data to the registers
            Registers.ApplyData(slot, x, y, data);

            if (spawned)
            {
                ChangeProgram(AIAgent.ProgramStates.SPAWN);
            }
            else
            {
                ChangeProgram(AIAgent.ProgramStates.DEPLOY);
            }
        }

        /// <summary>
        /// Derived from the registers' data, so it is left out of JSON.
        /// </summary>
        [JsonIgnore]
        public string DataID
        {
            get { return Registers.Data.DataID; }
        }

        public string AgentID
        {
            get { return Registers.AgentID; }
            set { Registers.AgentID = value; }
        }

        public bool IsWaiting
        {
            get { return _waiting; }
        }

        /// <summary>
        /// Replaces any pending delay rather than adding to it.
        /// </summary>
        public void AddActDelay(int count)
        {
            _actDelay = count;
        }

        public void ChangeProgram(ProgramStates program)
        {
            Registers.ClearDelays();
            Registers.ProgramIndex = (int)program;
            // Only entering ACT turns the pending delay into an interrupt. Resetting it to 0 keeps
            // a later re-entry into ACT from applying it again.
            if (Registers.ProgramIndex == (int)ProgramStates.ACT)
            {
                Registers.AddInterrupt(_actDelay);
                _actDelay = 0;
            }

            AIProg.Load(Registers);
        }

        /// <summary>
        /// Only sets the flag read by IsWaiting; Execute does not check it.
        /// </summary>
        public void SetWait(bool wait)
        {
            _waiting = wait;
        }

        public void Execute()
        {
            if (AIProg != null && !Registers.Destroy)
            {
                // Cleared before every run, so it reflects only the current step.
                Registers.AttackFrame = false;
                AIProg.Execute(Registers);

                if (Registers.ProgramIndex == (int)AIAgent.ProgramStates.ACT)
                {
                    Registers.ExecutePassives();
                }
            }

            // With FRAME_DELAY 1, Ready becomes true on the first call and the counter stops
            // there. This happens even when the program is null or the agent is destroyed.
            if (_delayCounter < FRAME_DELAY)
            {
                _delayCounter++;
                if (_delayCounter == FRAME_DELAY)
                {
                    Registers.Ready = true;
                }
            }
        }
    }
}
