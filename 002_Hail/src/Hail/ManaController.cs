/*
 * Tracks one player's mana for the battle HUD. Init takes the starting mana and the interval per
 * mana point from the first source that is set: battle mode data, then the AI system's data
 * provider, then a gamedata constant. After Init it listens to AI events. Energy generation reads
 * the owner's slot energy from the simulation state, and escalation replaces the interval. Each
 * change goes to the HUD as a MANA_UPDATE event carrying the owner, current mana and ticks per
 * mana. ManaThreshold is static, so all instances share and overwrite one interval.
 */
using UnityEngine;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Simulation;
using Hail.UI;

namespace Hail
{
    public class ManaController : MonoBehaviour, IAIEventListener
    {
        internal const int MAX_MANA = 10;

        public static float ManaThreshold { get; private set; }
        public int Mana { get { return _mana; } }

        private int _mana;
        private int _prevMana;
        private int _manaFillTime;
        private float _initialThreshold;
        private float _manaBarTimer;
        private bool _init;
        private HailPlayer _owner;

        public void Init(HailPlayer owner)
        {
            if (HailGame.Instance != null && HailGame.Instance.BattleModeData != null)
                _mana = HailGame.Instance.BattleModeData.InitialMana;
            else if (AISystem.Instance != null)
                _mana = AISystem.Instance.GameDataProvider.GetInitialManaForPlayer();
            else
                _mana = GamedataManager.Instance.Gamedata.Constants.GetConstantIntByID("initial_mana");

            _manaBarTimer = (_mana * ManaThreshold);
            _owner = owner;
            AIEventManager.Instance.RegisterForAllEvents(this);

            if (HailGame.Instance != null && HailGame.Instance.BattleModeData != null)
                ManaThreshold = HailGame.Instance.BattleModeData.ManaInterval;
            else if (AISystem.Instance != null)
                ManaThreshold = AISystem.Instance.GameDataProvider.GetManaInterval();
            else
                ManaThreshold = GamedataManager.Instance.Gamedata.Constants.GetConstantIntByID("mana_threshold");

            // A zero interval from any of the three sources falls back to 3 ticks per mana.
            if (ManaThreshold == 0)
                ManaThreshold = 3;

            _initialThreshold = ManaThreshold;
            SendManaUpdate();
            _init = true;
        }

        /// <summary>
        /// Re-posts the current mana and interval to the HUD.
        /// </summary>
        public void StartEscalation()
        {
            BattleModesData mode = GamedataManager.Instance.Gamedata.BattleModes.FindByPK(HailGame.Instance.BattleModeType);
            SendManaUpdate();
        }

        public void OnAIEvent(AIEvent e)
        {
            if (e.EventType == AIEvent.AIEventTypes.ENERGY_GENERATION)
            {
                // Energy events carry the whole simulation state; an argument of any other type is
                // ignored.
                AISystem.State state = e.Arg as AISystem.State;
                if (state == null)
                    return;

                _prevMana = _mana;
                _mana = state.GetAIPlayerForSlot(_owner.Slot).AvailableEnergy;

                // The HUD is told only when the owner's energy actually changed, e.g. from 4 to 5,
                // not on every generation tick.
                if (_mana != _prevMana) {
                    SendManaUpdate();
                }
            }
            else if (e.EventType == AIEvent.AIEventTypes.ENERGY_ESCALATION)
            {
                // Escalation events carry the new interval as a boxed int, which replaces the
                // shared static value but is posted only by this instance.
                ManaThreshold = (int) e.Arg;
                SendManaUpdate();
            }
        }

        private void SendManaUpdate()
        {
            BattleHudManaBarController.UpdateConfig config = new BattleHudManaBarController.UpdateConfig();
            config.owner = _owner.Owner;
            config.currentMana = _mana;
            config.ticksPerMana = ManaThreshold;
            EventManager.Instance.Post(new BattleHudEvent(BattleHudEvent.EventTypes.MANA_UPDATE, config, this));
        }
    }
}
