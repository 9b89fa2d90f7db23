/*
 * Range ring for a unit or spell placement. It follows OriginalTransform every frame, appears one
 * fixed update after Start, and listens to AI events for the agent it is registered to. Pre-spawn
 * activates it; spawn either hands off to a spell timer or removes it; damage plays an out
 * animation and then removes it; deactivate or death removes it at once. CleanUp unregisters the
 * listener and destroys the object.
 */
using BELNEZA.Simulation;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace Hail.UI
{
    public class UnitRangeIndicatorController : MonoBehaviour, IAIEventListener
    {
        [SerializeField]
        private bool removeOnDeploy;
        [SerializeField]
        private RectTransform IndicatorRect;
        [SerializeField]
        private GameObject SpellDropArea;
        [SerializeField]
        private SpawnIndicatorController RadialTimer;

        public Animation ac;
        public bool animOut;
        [SerializeField]
        private bool adjust = true;
        [SerializeField]
        private bool showClock = true;

        private AIAgent _agent;
        private Transform originalTransform;

        public Transform OriginalTransform
        {
            get { return originalTransform; }
            set
            {
                originalTransform = value;
                Refresh();
            }
        }

        private void Awake()
        {
            // Hidden here and shown by ShowRing after the next fixed update.
            IndicatorRect.gameObject.SetActive(false);
        }

        private void Start()
        {
            StartCoroutine(ShowRing());
        }

        public void RegisterRangeIndicator(AIAgent agent)
        {
            _agent = agent;
            AIEventManager.Instance.RegisterAgentEvents(_agent, this);
        }

        public void Init(float diameter, bool spawnPreview = false)
        {
            // When adjust is off, the prefab's size is kept and the diameter is ignored.
            if (!adjust)
                return;

            IndicatorRect.sizeDelta = new Vector2(diameter, diameter);

            if (spawnPreview)
            {
                // A spawn preview clears any rotation on the ring.
                IndicatorRect.transform.localEulerAngles = Vector3.zero;
            }
        }

        public void Toggle(bool on)
        {
            if (IndicatorRect.gameObject.activeInHierarchy != on)
            {
                IndicatorRect.gameObject.SetActive(on);
            }
        }

        public void StartPlayOutToDeath()
        {
            StartCoroutine(PlayAnimOutToDeath());
        }

        private void Refresh()
        {
            if (originalTransform != null)
            {
                // Snaps to the followed transform; with none set, the indicator stays where it is.
                transform.position = originalTransform.position;
            }
        }

        public void Update()
        {
            Refresh();
        }

        private IEnumerator ShowRing()
        {
            yield return new WaitForFixedUpdate();
            IndicatorRect.gameObject.SetActive(true);
        }

        private IEnumerator PlayAnimOutToDeath()
        {
            if(ac != null && ac.gameObject.activeInHierarchy)
            {
                ac.Play("SpellDropCast");
                // Waits frame by frame until the cast clip ends; skipped when the Animation is
                // missing or inactive.
                while(ac.IsPlaying("SpellDropCast"))
                {
                    yield return null;
                }
            }
            CleanUp();
        }

        public void CleanUp()
        {
            if(gameObject!=null)
            {
                if(_agent != null)
                {
                    // Unregisters before destroying so the event manager stops calling this
                    // listener.
                    AIEventManager.Instance.UnregisterAgentEvents(_agent, this);
                }
                Destroy(gameObject);
            }    
        }

        public void OnAIEvent(AIEvent e)
        {
            if (e == null)
            {
                return;
            }

            switch (e.EventType)
            {
                case AIEvent.AIEventTypes.PRESPAWN:
                    OnUnitPreSpawn();
                    break;
                case AIEvent.AIEventTypes.SPAWN:
                    // Spell agents keep the indicator to show their timer unless removeOnDeploy is
                    // set; all other spawns remove it.
                    if (e.Agent.Registers.Data.AgentType == GameplayCommon.AgentTypes.SPELL && !removeOnDeploy)
                    {
                        ValidateSpellTimer(e.Agent.Registers);
                    }
                    else
                    {
                        CleanUp();
                    }
                    break;
                case AIEvent.AIEventTypes.DAMAGE:
                    OnUnitDamage();
                    break;
                case AIEvent.AIEventTypes.DEACTIVATE:
                case AIEvent.AIEventTypes.DEATH:
                    CleanUp();
                    break;
            }
        }

        private void OnUnitPreSpawn()
        {
            gameObject.SetActive(true);
        }

        public void ValidateSpellTimer(AIRegisters reg)
        {
            // During fast updating nothing happens, and the indicator is not cleaned up here.
            if (!ActorManager.Instance.IsFastUpdating)
            {
                // Only spells with a lifetime get a timer; Lifetime is used when positive,
                // otherwise InstantLifetime.
                if (reg.Data.Lifetime > 0 || reg.Data.InstantLifetime > 0)
                {
                    gameObject.SetActive(true);
                    SpellDropArea.SetActive(false);
                    Vector3 worldPos;
                    HailGame.PositionToWorld(reg.PosX, reg.PosY, out worldPos);
                    Vector3 uiPos = WindowsManager.SuperCamToUICam(worldPos);
                    // Team 0 is passed as the player side.
                    ShowSpellTimer(uiPos, reg.Data.Lifetime > 0 ? reg.Data.Lifetime : reg.Data.InstantLifetime, AISystem.SlotToTeam(reg.Slot) == 0);
                }
            }
        }

        private void ShowSpellTimer(Vector3 worldPos, int duration, bool player)
        {
            if (!showClock)
            {
                return;
            }

            if (RadialTimer != null)
            {
                RadialTimer.gameObject.SetActive(true);
                // The duration is in milliseconds and converted to seconds, for example 2500
                // becomes 2.5.
                RadialTimer.ShowSpawn(duration / 1000.0f, Color.white);
            }
            else
            {
                // Without a RadialTimer, a separate SpellTimer prefab is added to the battle
                // canvas layer so it is not part of this object when CleanUp destroys it.
                SpawnIndicatorController spellTimer = UIPrefabsManager.Load<SpawnIndicatorController>("Hail/1.0_Battle/Indicators/SpellTimer");
                WindowsManager.AddToCanvas(spellTimer.gameObject, UILayer.BATTLE);
                spellTimer.transform.position = worldPos;
                spellTimer.ShowSpawn(duration / 1000.0f, !player);
            }

            CleanUp();
        }

        private void OnUnitDamage()
        {
            if (!animOut)
            {
                // The flag ensures only the first damage event starts the out animation.
                animOut = true;
                StartCoroutine(PlayAnimOutToDeath());
            }
        }
    }
}
