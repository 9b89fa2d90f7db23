/*
 * Drives one actor's visuals from its AI agent: Animator parameters, FX moves, effect prefabs
 * (ECs), spawned props, material scrolling and custom audio. Init caches the Animator and its
 * clips, builds lookups for move sets and event responders, then registers with AIEventManager and
 * HailTickManager; OnDestroy undoes both registrations. Each frame, Update copies the agent's
 * program speed and movement into the Animator. Ticks advance move-set FX at program speed.
 * OnAIEvent sends each event for this agent to responders whose conditions pass; Run plays states,
 * ECs, moves, props and audio, and Stop ends persistent effects. Move sets start their FX move
 * when their Animator state is entered, aim it at the matching damage order and fast-forward it to
 * the current tick.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using BELNEZA;
using BELNEZA.Simulation;
using BELNEZA.Gadget;
using static BELNEZA.AssetManager;

/// <summary>
/// Init must run before the animator does anything useful, because Update, OnAIEvent and every
/// lookup bail out or find nothing while _actor and _animator are unset.
/// </summary>
public class HailAnimator : MonoBehaviour, IAIEventListener
{
    /// <summary>
    /// Responders are indexed by event type in Init, so items added to this list afterwards never
    /// receive events until Init runs again.
    /// </summary>
    public List<AIEventResponder> EventResponders = new List<AIEventResponder>();
    /// <summary>
    /// Only the first set per AnimState is used by the tick and event paths; GetAnimMoveSet also
    /// returns the first match, so duplicates are skipped.
    /// </summary>
    public List<AnimMoveSet> AnimMoveSets = new List<AnimMoveSet>();
    public List<MaterialConfig> MaterialConfigs = new List<MaterialConfig>();
    public List<CustomFXConfig> FXConfigs = new List<CustomFXConfig>();
    /// <summary>
    /// Set LoopAttackAnimation when the ability0 state should keep repeating; PlayState then also
    /// sets the animator's "loop" bool.
    /// </summary>
    public bool LerpIn = true;
    public GameObject RotateObjectOnTarget;
    public bool ScaleUnitOnHit;
    public ScaleUnitConfig ScaleConfig;
    public bool StartSleeping;
    public bool StartHidden;
    public bool LoopAttackAnimation;
    public bool HasIntroAnimation;
    public bool LerpInOnSpawn;
    public float ScaleDuration = 1.0f;
    public float RotationSpeed = 1.0f;
    public bool BuildingLerp;
    public bool AlwaysRotate;
    public bool ScaleOnState;
    public AIEvent.AIEventTypes ScaleEvent;
    public AnimationCurve ScaleCurveX;
    public AnimationCurve ScaleCurveY;
    public AnimationCurve ScaleCurveZ;
    public GameObject RotationObject;
    public float RotationDelay;
    /// <summary>
    /// Animator controllers indexed by the agent's HordeIndex; Init swaps one in only when the list
    /// has an entry at that index.
    /// </summary>
    public AIAgent.ProgramStates IntroState;
    public bool AnimatorForceMove;
    public List<AnimatorOverrideController> OverrideControllers = new List<AnimatorOverrideController>();

    /// <summary>
    /// AnimIDIndex fields on responders and move sets are serialized positions into this array, so
    /// reordering or inserting entries changes which state every saved index selects. Valid indexes
    /// run 0 to 14, and each entry has a hash in anim_Lookup, which PlayState needs.
    /// </summary>
    public static string[] ANIM_IDS = new string[] {
        ANIM_MOVE_TRIGGER,
        ANIM_ABILITY_TRIGGER,
        "an_chr_ability1_default",
        "an_chr_move_charge",
        ANIM_INTRO,
        "an_chr_ability0_special",
        "an_chr_ability1_special",
        "an_chr_ability2_special",
        "an_chr_ability3_special",
        "an_chr_ability4_special",
        "an_chr_ability5_special",
        "an_chr_ability6_special",
        "an_chr_ability7_special",
        ANIM_SPECIAL_TRIGGER,
        "an_chr_attack_end"
    };

    /// <summary>
    /// Trigger and state names the Animator controller must define; ANIM_INTRO and ANIM_ACT_INTRO
    /// are also checked against clip names in _stateClipPairList.
    /// </summary>
    public const string ANIM_SPEED_FLOAT = "speed";
    public const string ANIM_ABILITY_TRIGGER = "an_chr_ability0_default";
    public const string ANIM_SPECIAL_TRIGGER = "an_chr_attack_special";
    public const string ANIM_MOVE_TRIGGER = "an_chr_move_default";
    public const string ANIM_MOVE_IDLE = "an_chr_idle_default";
    public const string ANIM_INTRO = "an_chr_intro";
    public const string ANIM_ACT_INTRO = "an_chr_act_intro";
    public const string ANIM_SPECIAL_INDEX = "an_chr_ability_special_index";

    /// <summary>
    /// Hashed once so the per-frame SetBool in Update avoids hashing the string each call.
    /// </summary>
    static readonly int anim_Moving = Animator.StringToHash("moving");
    static readonly int anim_ForceIdle = Animator.StringToHash("force_idle");

    [SerializeField] bool _audioCustomMovement = false;
    public bool AudioCustomMovement { get { return _audioCustomMovement; } }

    /// <summary>
    /// Precomputed trigger hashes keyed by state name. PlayState indexes this directly, so any
    /// state passed to it must appear here; it holds every ANIM_IDS entry plus the idle state.
    /// </summary>
    public static Dictionary<string, int> anim_Lookup = new Dictionary<string, int>() {
        { ANIM_MOVE_TRIGGER, Animator.StringToHash(ANIM_MOVE_TRIGGER) },
        { ANIM_ABILITY_TRIGGER, Animator.StringToHash(ANIM_ABILITY_TRIGGER) },
        { "an_chr_ability1_default", Animator.StringToHash("an_chr_ability1_default") },
        { "an_chr_attack_end", Animator.StringToHash("an_chr_attack_end") },
        { ANIM_MOVE_IDLE, Animator.StringToHash(ANIM_MOVE_IDLE) },
        { "an_chr_move_charge", Animator.StringToHash("an_chr_move_charge") },
        { "an_chr_ability0_special", Animator.StringToHash("an_chr_ability0_special") },
        { "an_chr_ability1_special", Animator.StringToHash("an_chr_ability1_special") },
        { "an_chr_ability2_special", Animator.StringToHash("an_chr_ability2_special") },
        { "an_chr_ability3_special", Animator.StringToHash("an_chr_ability3_special") },
        { "an_chr_ability4_special", Animator.StringToHash("an_chr_ability4_special") },
        { "an_chr_ability5_special", Animator.StringToHash("an_chr_ability5_special") },
        { "an_chr_ability6_special", Animator.StringToHash("an_chr_ability6_special") },
        { "an_chr_ability7_special", Animator.StringToHash("an_chr_ability7_special") },
        { ANIM_INTRO, Animator.StringToHash(ANIM_INTRO) },
        { ANIM_SPECIAL_TRIGGER, Animator.StringToHash(ANIM_SPECIAL_TRIGGER) },
    };

    /// <summary>
    /// Cleared by SetActive(false) to make OnAIEvent ignore all events without unregistering.
    /// </summary>
    bool _active = true;
    float _currentNormal = 1.0f;

    /// <summary>
    /// Filled in Init from AnimMoveSets, keeping the first set for each AnimState; OnDestroy walks
    /// it to clean up each set's move.
    /// </summary>
    Dictionary<string, AnimMoveSet> _animMoveLookup = new Dictionary<string, AnimMoveSet>();

    /// <summary>
    /// Set by FreezeAnimation; nothing in this class clears it, so afterwards Update stops writing
    /// speed and the moving flag.
    /// </summary>
    bool _frozen = false;

    bool _lastMoveState;
    /// <summary>
    /// Move loaded by PlayMove; it uses standard update, so Update advances it with frame time, and
    /// a new PlayMove destroys the previous one.
    /// </summary>
    Move _move;
    HailActor _actor;
    Animator _animator;
    FXPropController _fxPropController;
    /// <summary>
    /// Starts empty so GetBehaviour returns null rather than failing when the object has no
    /// Animator.
    /// </summary>
    HailAnimatorStateBehaviour[] _behaviours = new HailAnimatorStateBehaviour[0];

    /// <summary>
    /// Maps a clip name to the clip actually played: the override clip for override controllers, or
    /// the clip itself otherwise. State names are looked up here, so clip names must match state
    /// names for intros and speed mods to work.
    /// </summary>
    Dictionary<string, AnimationClip> _stateClipPairList = new Dictionary<string, AnimationClip>();

    public HailActor Actor { get { return _actor; } }

    public Animator Anim { get { return _animator; } }

    public Dictionary<string, AnimationClip> StateClipPairList { get { return _stateClipPairList; } }

    /// <summary>
    /// Linear scan that returns the first set whose AnimState equals moveSet, or null.
    /// </summary>
    public AnimMoveSet GetAnimMoveSet(string moveSet) {
        for(int i = 0; i < AnimMoveSets.Count; i++) {
            if(AnimMoveSets[i].AnimState == moveSet) {
                return AnimMoveSets[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Maps a custom audio id to the play handle returned by AudioManager so StopCustomAudio can
    /// stop that sound later.
    /// </summary>
    [SerializeField] Dictionary<string, int> activeAudioEvents = new Dictionary<string, int>();

    public void PauseAnimator() {
        if(_animator != null) {
            _animator.speed = 0;
        }
    }

    /// <summary>
    /// Only the first play under an id is tracked. While that id is still registered, later plays
    /// start the sound but keep no handle, so StopCustomAudio stops only the first instance.
    /// </summary>
    public void PlayCustomAudio(string id, AudioEvent ev) {
        if(!activeAudioEvents.ContainsKey(id)) {
            int fromId = AudioManager.Instance.PlayUI(ev, true, null, true);

            activeAudioEvents.Add(id, fromId);
        } else {
            AudioManager.Instance.PlayUI(ev, true, null, true);
        }
    }

    /// <summary>
    /// Stops the tracked instance and frees the id, so the next PlayCustomAudio with that id is
    /// tracked again.
    /// </summary>
    public void StopCustomAudio(string id) {
        if(activeAudioEvents.ContainsKey(id)) {
            AudioManager.Instance.StopFromId(activeAudioEvents[id]);
            activeAudioEvents.Remove(id);
        }
    }

    /// <summary>
    /// Event-type keyed lookups built in Init; each list entry pairs a responder with the condition
    /// set that must pass for that event.
    /// </summary>
    private Dictionary<int, List<AIEventResponder>> _responderLookup = new Dictionary<int, List<AIEventResponder>>();

    private Dictionary<int, List<AnimEventConditionResponderSet>> _activationLookup = new Dictionary<int, List<AnimEventConditionResponderSet>>();

    private Dictionary<int, List<AnimEventConditionResponderSet>> _deactivationLookup = new Dictionary<int, List<AnimEventConditionResponderSet>>();

    /// <summary>
    /// Runs once per actor set-up; order matters because move sets read the clip map and the
    /// behaviours gathered earlier, and registration comes last so no event or tick arrives before
    /// the lookups exist.
    /// </summary>
    public void Init(HailActor actor) {
        _actor = actor;

        if(GetComponent<Animator>() != null) {
            _animator = GetComponent<Animator>();

            _behaviours = _animator.GetBehaviours<HailAnimatorStateBehaviour>();

            if(StartSleeping) {
                _animator.SetTrigger("sleep");
            }
            
            // Example: HordeIndex 1 with two override controllers picks the second; with only one
            // controller the existing controller stays.
            if(OverrideControllers.Count > actor.Agent.HordeIndex) {
                _animator.runtimeAnimatorController = OverrideControllers[actor.Agent.HordeIndex];
            }

            if(_animator.runtimeAnimatorController != null) {
                string[] clipNames;

                // Exact type test, so a subclass of AnimatorOverrideController takes the
                // plain-controller branch.
                if(_animator.runtimeAnimatorController.GetType() == typeof(AnimatorOverrideController)) {
                    AnimatorOverrideController overrideController = (AnimatorOverrideController)_animator.runtimeAnimatorController;

                    AnimationClipPair[] pairs = overrideController.clips;

                    clipNames = new string[pairs.Length];

                    for(int i = 0; i < pairs.Length; i++) {
                        // Keys use the original clip name, the one the base controller's states
                        // refer to, while the value is the replacement clip. Pairs without an
                        // override are left out, so GetClipForState returns null for them.
                        clipNames[i] = pairs[i].originalClip.name;

                        if(!_stateClipPairList.ContainsKey(clipNames[i])) {
                            if(pairs[i].overrideClip != null) {
                                _stateClipPairList.Add(clipNames[i], pairs[i].overrideClip);
                            }
                        }
                    }
                } else {
                    AnimationClip[] clips = _animator.runtimeAnimatorController.animationClips;

                    clipNames = new string[clips.Length];

                    for(int i = 0; i < clips.Length; i++) {
                        clipNames[i] = clips[i].name;

                        if(!_stateClipPairList.ContainsKey(clipNames[i])) {
                            if(clips[i] != null) {
                                _stateClipPairList.Add(clipNames[i], clips[i]);
                            }
                        }
                    }
                }
            }
        }

        // Cleared so a second Init call does not hit duplicate keys on Add.
        _animMoveLookup.Clear();

        for(int i = 0; i < AnimMoveSets.Count; i++) {
            if(!_animMoveLookup.ContainsKey(AnimMoveSets[i].AnimState)) {
                AnimMoveSet set = AnimMoveSets[i];

                _animMoveLookup.Add(set.AnimState, set);

                // With an Animator present, a set whose state has no HailAnimatorStateBehaviour is
                // left uninitialized: it gets no source, clip or speed mod and never receives
                // ENTER events.
                if(_animator != null) {
                    HailAnimatorStateBehaviour behaviour = GetBehaviour(set.AnimState);
                    if(behaviour == null) {
                        continue;
                    }

                    set.Init(this, behaviour, actor);
                }
                else {
                    set.Init(this, null, actor);
                }
            }
        }

        for(int i = 0; i < EventResponders.Count; i++)
        {
            AIEventResponder a = EventResponders[i];

            // A responder is added once per activation condition under that condition's event
            // type, so one responder can listen to several event types.
            for(int j = 0; j < a.ActivationConditionSet.Conditions.Count; j++)
            {
                if (!_activationLookup.ContainsKey((int)a.ActivationConditionSet.Conditions[j].AnimEventType)) {
                    _activationLookup.Add((int)a.ActivationConditionSet.Conditions[j].AnimEventType, new List<AnimEventConditionResponderSet>());
                }

                _activationLookup[(int)a.ActivationConditionSet.Conditions[j].AnimEventType].Add(new AnimEventConditionResponderSet(a.ActivationConditionSet, a));
            }

            // Only persistent responders get deactivation entries; non-persistent ones are never
            // stopped through events.
            if (a.Persistent)
            {
                for (int j = 0; j < a.DeactivationConditionSet.Conditions.Count; j++) {
                    if (!_deactivationLookup.ContainsKey((int)a.DeactivationConditionSet.Conditions[j].AnimEventType)) {
                        _deactivationLookup.Add((int)a.DeactivationConditionSet.Conditions[j].AnimEventType, new List<AnimEventConditionResponderSet>());
                    }

                    _deactivationLookup[(int)a.DeactivationConditionSet.Conditions[j].AnimEventType].Add(new AnimEventConditionResponderSet(a.DeactivationConditionSet, a));
                }
            }

            // Run needs Source to call PlayMove and Delay on this animator.
            a.Source = this;
        }

        _fxPropController = GetComponent<FXPropController>();

        // Props are switched on only for agents whose ProgramIndex is above zero; with index 0 the
        // prop flags are left as they are.
        if (actor.Agent.Registers.ProgramIndex > 0 && _fxPropController != null) {
            if (_fxPropController.propList != null && _fxPropController.propList.Count > 0) {
                for (int i = 0; i < _fxPropController.propList.Count; i++) {
                    _fxPropController.propList[i].propEnable = true;
                }
            }
        }

        // Writes scroll speeds straight into the referenced material asset, so every renderer
        // sharing that material scrolls at the same speed.
        for(int i = 0; i < MaterialConfigs.Count; i++) {
            MaterialConfigs[i].TargetMaterial.SetFloat("_MainTexUVSpeedX", MaterialConfigs[i].UVSpeedX);
            MaterialConfigs[i].TargetMaterial.SetFloat("_MainTexUVSpeedY", MaterialConfigs[i].UVSpeedY);
        }

        if(AIEventManager.Instance != null) {
            AIEventManager.Instance.RegisterForAllEvents(this);
        }

        if (HailTickManager.Instance != null) {
            HailTickManager.Instance.RegisterTickUpdate(UpdateTicks);
        }
    }

    /// <summary>
    /// Replaces any running move: the old one is stopped and its GameObject destroyed before the
    /// named move is loaded on the actor and aimed at the actor itself.
    /// </summary>
    public void PlayMove(string moveName) {
        if(_move != null) {
            _move.Stop();
            if (_move.gameObject != null) {
                GameObject.Destroy(_move.gameObject);
            }
        }

        _move = FXManager.Instance.LoadMove(moveName, _actor.gameObject, AssetStorage.TEMPORARY);
        // Standard update lets Update advance this move with Time.deltaTime instead of waiting for
        // ticks.
        _move.useStandardUpdate = true;
        _move.CurrentTime = 0.0f;

        List<FXHitData> targets = new List<FXHitData>() {
                    new FXHitData() {
                        target = _actor.gameObject,
                    },
                };

        _move.SetTargets(targets);
        _move.Play();
    }

    /// <summary>
    /// Stops every responder's effect, cleans up each move set's move, then drops both
    /// registrations so neither manager calls back into a destroyed component.
    /// </summary>
    public void OnDestroy() {
        for(int i = 0; i < EventResponders.Count; i++) {
            AIEventResponder responder = EventResponders[i];
            if(responder != null) {
                responder.Stop(null, null);
            }
        }
        if (_animMoveLookup != null) {
            foreach (string moveSet in _animMoveLookup.Keys) {
                if (_animMoveLookup[moveSet] == null) {
                    continue;
                }
                _animMoveLookup[moveSet].CleanUp();
            }
        }

        if (AIEventManager.Instance != null) {
            AIEventManager.Instance.UnRegisterForAllEvents(this);
        }

        if (HailTickManager.Instance != null) {
            HailTickManager.Instance.UnregisterTickUpdate(UpdateTicks);
        }
    }

    /// <summary>
    /// Re-registers after a disable; it returns quietly when no AIEventManager exists.
    /// </summary>
    public void OnEnable() {
        if(AIEventManager.Instance == null) {
            return;
        }

        AIEventManager.Instance.RegisterForAllEvents(this);
    }

    /// <summary>
    /// The per-frame path. Force-moved sets advance standard-update moves here, then the Animator
    /// speed and moving flag are synced while the game is running.
    /// </summary>
    void Update () {
        if(AnimatorForceMove) {
            for(int i = 0; i < AnimMoveSets.Count; i++) {
                AnimMoveSet set = AnimMoveSets[i];
                if(set == null) {
                    continue;
                }

                // Example: a program speed of 150 gives speedMod 1.5, so a 0.02 s frame advances
                // each move by 0.03 s. Without an actor the moves run at real time.
                float speedMod = 1.0f;
                if(_actor != null) {
                    speedMod = _actor.Agent.Registers.GetProgramSpeed();
                    speedMod = speedMod / 100.0f;
                }

                // Passing true advances only moves flagged for standard update, leaving
                // tick-driven moves to UpdateTicks, so a move is never advanced twice.
                set.Update(Time.deltaTime * speedMod, true);
            }
        }

        if(_move != null && _move.useStandardUpdate) {
            _move.UpdateState(Time.deltaTime);
        }

        //Checking for anim updates

        if(_actor == null || _actor.Agent == null || _actor.Agent.AIProg == null || _animator == null) {
            return;
        }

        if(HailGame.Instance.GameState != HailGame.GameStates.RUNNING) {
            return;
        }

        AIRegisters regs = _actor.Agent.Registers;

        // A freeze frame pauses the Animator and skips the moving flag until the register clears.
        if(regs.FreezeFrame) {
            _animator.speed = 0;
            return;
        }

        if(!_frozen)
        {
            // Program speed is a percentage: 100 plays at normal speed, 50 at half.
            _animator.speed = _actor.Agent.Registers.GetProgramSpeed() / 100.0f;

            //Convert program state into boolean animator looking for.

            bool isMoving = AgentIsMoving(regs);

            SetBool(anim_Moving, isMoving);
        }
    }

    /// <summary>
    /// Tick-driven counterpart to Update; it advances only moves whose useStandardUpdate is false.
    /// </summary>
    public void UpdateTicks(float dt) {
        if(_actor != null && _actor.Agent != null || AnimatorForceMove) {
            for(int i = 0; i < AnimMoveSets.Count; i++) {
                AnimMoveSet set = AnimMoveSets[i];
                if(set == null) {
                    continue;
                }

                float speedMod = _actor.Agent.Registers.GetProgramSpeed();
                speedMod = speedMod / 100.0f;
                
                // States whose name contains "special" ignore program speed and always run at 1x.
                if(AnimMoveSets[i].AnimState.Contains("special")) {
                    speedMod = 1.0f;
                }
                
                set.Update(dt * speedMod, false);
            }
        }
    }

    public void Render() { }

    public void SetActive(bool active) {
        _active = active;
    }

    /// <summary>
    /// Zeroes the speed before firing the trigger; Update sets the speed again from program speed
    /// on its next running frame unless the agent is freeze-framed or FreezeAnimation has run.
    /// </summary>
    public void PlayIntroAnimation() {
        if(_animator != null) {
            _animator.speed = 0;
        }

        // The trigger fires only when a clip is named exactly after the intro state, so
        // controllers without that clip stay idle.
        if(_stateClipPairList.ContainsKey(ANIM_INTRO) && _animator != null) {
            _animator.SetTrigger("intro");
        }
    }

    public void PlayActIntroAnimation() {
        if(_animator != null) {
            _animator.speed = 0;
        }

        if(_stateClipPairList.ContainsKey(ANIM_ACT_INTRO) && _animator != null) {
            _animator.SetTrigger("act_intro");
        }
    }

    public void FreezeAnimation() {
        if(Anim != null) {
            Anim.speed = 0;
        }

        _frozen = true;
    }

    /// <summary>
    /// Cleans up the moves of all non-special sets; special moves keep running.
    /// </summary>
    public void StopAllMoves() {
        for(int i = 0; i < AnimMoveSets.Count; i++) {
            if(AnimMoveSets[i].AnimState.Contains("special")) { continue; }

            AnimMoveSets[i].CleanUp();
        }
    }

    /// <summary>
    /// The special argument is written to the special-index integer before the trigger fires, so
    /// transitions out of the triggered state can branch on it.
    /// </summary>
    public void PlayState(string state, int special = 0) {
        if(_animator == null)
            return;

        // Cleared first so the movement transition cannot compete with the triggered state.
        SetBool(anim_Moving, false);

        // If the state is already current, force_idle is also triggered so the Animator can leave
        // and re-enter it, which restarts the clip.
        if(IsPlaying(state)) {
            _animator.SetTrigger(anim_ForceIdle);
        }

        _animator.SetInteger(ANIM_SPECIAL_INDEX, special);

        // Throws if state has no entry in anim_Lookup.
        _animator.SetTrigger(anim_Lookup[state]);

        // Only the ability0 state sets the loop bool; nothing here resets it.
        if(state == ANIM_ABILITY_TRIGGER && LoopAttackAnimation) {
            _animator.SetBool("loop", true);
        }
    }

    /// <summary>
    /// Uses the UnityEngine.Object bool conversion, which also treats a destroyed Animator as
    /// absent.
    /// </summary>
    public void SetBool(int id, bool b) {
        if(_animator) {
            _animator.SetBool(id, b);
        }
    }

    public void SetBool(string id, bool b) {
        if(_animator == null) {
            return;
        }

        _animator.SetBool(id, b);
    }

    public void SetFloat(string id, float f) {
        if(_animator == null) {
            return;
        }

        _animator.SetFloat(id, f);
    }

    /// <summary>
    /// The callback is wrapped so a null callback is ignored when the wait ends.
    /// </summary>
    public void Delay(float f, System.Action callback) {
        StartCoroutine(DelayRoutine(f, () => { if(callback != null) callback(); }));
    }

    /// <summary>
    /// The callback runs once per interval until the elapsed count reaches duration, then complete
    /// runs once.
    /// </summary>
    public void DelayInterval(float duration, float interval, System.Action callback, System.Action complete) {
        StartCoroutine(DelayRoutine(duration, interval, () => { if(callback != null) callback(); }, () => { if(complete != null) complete(); }));
    }

    IEnumerator DelayRoutine(float f, System.Action callback) {
        yield return new WaitForSeconds(f);

        if(callback != null) {
            callback();
        }

    }

    /// <summary>
    /// Example: duration 1 and interval 0.25 raise t to 0.25, 0.5, 0.75 and 1.0, so the callback
    /// runs four times before complete. The count is ceil(duration / interval).
    /// </summary>
    IEnumerator DelayRoutine(float duration, float interval, System.Action callback, System.Action complete) {
        float t = 0.0f;

        while(t < duration) {
            t += interval;

            yield return new WaitForSeconds(interval);

            if(callback != null) {
                callback();
            }
        }

        complete();
    }

    /// <summary>
    /// Returns null when no clip is stored for the state, which GetAnimSpeedMod treats as a 1x
    /// speed mod.
    /// </summary>
    public AnimationClip GetClipForState(string state) {
        if(!_stateClipPairList.ContainsKey(state)) {
            return null;
        }

        return _stateClipPairList[state];
    }

    /// <summary>
    /// Checks only Animator layer 0.
    /// </summary>
    public bool IsPlaying(string id) {
        if(_animator == null) {
            return false;
        }

        return _animator.GetCurrentAnimatorStateInfo(0).IsName(id);
    }

    /// <summary>
    /// Returns the first behaviour whose State matches, or null; Init relies on null to skip sets
    /// without a behaviour.
    /// </summary>
    public HailAnimatorStateBehaviour GetBehaviour(string state) {
        for(int i = 0; i < _behaviours.Length; i++) {
            if(_behaviours[i].State != state) {
                continue;
            }
            return _behaviours[i];
        }

        return null;
    }

    /// <summary>
    /// Spells with zero move damage never count as moving; otherwise stun or freeze stops movement,
    /// and any nonzero MoveX or MoveY means moving.
    /// </summary>
    public bool AgentIsMoving(AIRegisters reg) {
        if(reg.Data.MoveType == (int)GameplayCommon.MovementTypes.SPELL && reg.Data.MoveDamage == 0) {
            return false;
        }

        if(reg.StunCount > 0 || reg.FreezeCount > 0) {
            return false;
        }

        return !(reg.MoveX == 0 && reg.MoveY == 0);
    }

    public bool AgentStunned(AIRegisters reg) {
        return reg.StunCount > 0;
    }

    public bool AgentIsFrozen(AIRegisters reg) {
        return reg.FreezeCount > 0;
    }

    /// <summary>
    /// Drops events while ActorManager fast-updates, while deactivated, or when they belong to
    /// another agent. Activations run before deactivations, so an event listed in both starts a
    /// responder and then stops it.
    /// </summary>
    public void OnAIEvent(AIEvent e) {
        if(ActorManager.Instance.IsFastUpdating) {
            return;
        }

        if(!_active) {
            return;
        }

        if(e == null || _actor == null || e.Agent != _actor.Agent) {
            return;
        }

        int eventType = (int)e.EventType;

        if(_activationLookup.ContainsKey(eventType)) {
            List<AnimEventConditionResponderSet> activations = _activationLookup[eventType];

            for(int i = 0; i < activations.Count; i++) {
                // A responder fires only if its ConfigID matches the agent's prefab config (or is
                // -1) and its condition set accepts the event argument.
                if(activations[i].Responder.CheckID((int)e.Agent.Registers.Data.PrefabConfig) && activations[i].EventCondition.Check(e.Arg)) {
                    activations[i].Responder.Run(e, _actor);
                }
            }
        }

        if(_deactivationLookup.ContainsKey(eventType)) {
            List<AnimEventConditionResponderSet> deactivations = _deactivationLookup[eventType];

            for(int i = 0; i < deactivations.Count; i++) {
                if(deactivations[i].Responder.CheckID((int)e.Agent.Registers.Data.PrefabConfig) && deactivations[i].EventCondition.Check(e.Arg)) {
                    deactivations[i].Responder.Stop(e, _actor);
                }
            }
        }

        // Each matching event adds a new HailAnimatorScaler component; nothing here removes
        // earlier ones.
        if(ScaleOnState && ScaleEvent == e.EventType) {
            gameObject.AddComponent<HailAnimatorScaler>().Set(ScaleDuration, ScaleCurveX, ScaleCurveY, ScaleCurveZ);
        }
    }

    /// <summary>
    /// One serialized reaction to AI events. Run plays any mix of a move, props, an Animator state,
    /// an EC and audio; Stop ends a persistent EC.
    /// </summary>
    [System.Serializable]
    public class AIEventResponder : IRenderable {
        public HailAnimator Source;

        public bool DebugMe;

        public AnimEventConditionSet ActivationConditionSet;
        public AnimEventConditionSet DeactivationConditionSet;

        public int AnimIDIndex;

        public bool PlayAnim;
        public bool PlayEC;
        public bool PlayMove;
        public bool PlayECOnTarget;
        public bool InvertECAttachment;

        public GameObject EC;
        public GameObject MovePrefab;

        public bool Persistent;

        public bool UseTeamForEC;

        public bool UseActorRendererForEC;
        /// <summary>
        /// -1 matches every prefab config; any other value must equal the agent's PrefabConfig.
        /// </summary>
        public int ConfigID = -1;
        public bool StopOnDeath = true;

        /// <summary>
        /// -1 allows unlimited runs; 0 blocks every run; 2 allows two. The count is kept per
        /// responder instance and never resets here.
        /// </summary>
        public int MaxActivationCount = -1;
        private int _activationCount = 0;

        /// <summary>
        /// Effect started by the last run; while set, Persistent responders refuse to run again and
        /// PlayEC does not load another.
        /// </summary>
        private FX _currentFx;

        public AudioEvent AudioToTrigger;
        public string StopAudioId = string.Empty;
        public string PlayAudioId = string.Empty;

        public List<AnimProp> AnimProp = new List<AnimProp>();

        public bool Collapsed { get; set; }

        /// <summary>
        /// Named after the first activation condition's event type, with an error label when there
        /// is none.
        /// </summary>
        public string DisplayName {
            get {
                if(ActivationConditionSet.Conditions.Count < 1) {
                    return "ERROR - NO ACTIVATION EVENT";
                }

                return ActivationConditionSet.Conditions[0].AnimEventType.ToString();
            }
        }

        public bool CheckID(int config) {
            if(ConfigID == -1) {
                return true;
            }

            return (config == ConfigID);
        }

        /// <summary>
        /// Returns early, skipping everything including audio, when the activation limit is reached
        /// or a persistent EC is still alive. The count goes up after the move and props but before
        /// the animation, EC and audio steps, so it rises even if EC is null and the method returns
        /// early.
        /// </summary>
        public void Run(AIEvent e, HailActor actor) {
            if(MaxActivationCount >= 0 && _activationCount >= MaxActivationCount) {
                return;
            }

            if(_currentFx != null && Persistent) {
                return;
            }


            if(PlayMove && MovePrefab != null) {
                Source.PlayMove(MovePrefab.name);
            }

            for(int i = 0; i < AnimProp.Count; i++) {
                AnimProp[i].Run(actor);
            }

            _activationCount++;
            
            if(PlayAnim) {
                if(actor.KeyframeAnimator != null) {
                    string state = ANIM_IDS[AnimIDIndex];

                    // Keyframe actors have no Animator state to enter, so the ability0 move set is
                    // started by hand one frame (1/30 s) after the attack pose.
                    if(state.Contains("ability0")) {
                        actor.KeyframeAnimator.PlayState(HailKeyframeAnimator.KeyframeState.ATTACK);

                        AnimMoveSet set = actor.AnimControl.GetAnimMoveSet(state);
                        if(set != null) {
                            Source.Delay(1.0f / 30.0f, () => { set.PlayAnim(); });
                        }
                    } else if(state.Contains("move")) {
                        actor.KeyframeAnimator.PlayState(HailKeyframeAnimator.KeyframeState.RUN);
                    }
                } else {
                    if(e.EventType == AIEvent.AIEventTypes.ACTIVATE_SPECIAL) { // *** hack alert ***
                        AnimMoveSet set = actor.AnimControl.GetAnimMoveSet(ANIM_IDS[AnimIDIndex]);
                        if(set != null && set.MovePrefab != null) {
                            set.PlayAnim();
                        }
                    }
                    // Requires AnimIDIndex to address ANIM_IDS; every entry there has a hash in
                    // anim_Lookup.
                    actor.AnimControl.PlayState(ANIM_IDS[AnimIDIndex], 0);
                }
            }

            if(PlayEC && _currentFx == null) {
                GameObject ecTarget = actor.gameObject;

                if(PlayECOnTarget) {
                    // Walks all agents to find the one whose id equals this agent's TargetID and
                    // uses its actor's object; if none is found the EC stays on the actor itself.
                    foreach(string id in AISystem.Instance.Agents.Keys) {
                        if(id == actor.Agent.Registers.TargetID) {
                            if(ActorManager.Instance.Actors.ContainsKey(AISystem.Instance.Agents[id])) {
                                ecTarget = ActorManager.Instance.Actors[AISystem.Instance.Agents[id]].gameObject;
                                break;
                            }
                        }
                    }
                }

                // With no EC prefab the method returns here, so the audio steps below are skipped
                // too.
                if(EC == null) {
                    return;
                }

                string ecName = EC.name;
                // Team 1 swaps "_default" for "_team1" in the EC name; other teams use the name
                // unchanged.
                if(UseTeamForEC) {
                    int team = AISystem.SlotToTeam(actor.Agent.Registers.Slot);
                    if(team == 1) {
                        ecName = EC.name.Replace("_default", "_team1");
                    }
                }

                // Death ECs go through the pooled HailDeath and are not stored in _currentFx, so
                // Stop does not affect them.
                if(e.EventType == AIEvent.AIEventTypes.DEATH || e.EventType == AIEvent.AIEventTypes.DEATH_DAMAGE) {                    
                    HailDeath hd = FXPoolManager.Instance.Get<HailDeath>("death");

                    if(ecTarget == null) {
                        ecTarget = actor.gameObject;
                    }

                    // Passing the team makes the EC use the actor's team renderer; -1 turns that
                    // off.
                    hd.KickOffDeath(ecTarget, ecName, UseActorRendererForEC ? AISystem.SlotToTeam(actor.Agent.Registers.Slot) : -1);
                }
                else if(InvertECAttachment)
                {
                    if(ecTarget != null)
                    {
                        if(_currentFx == null) {

                            // Inverted attachment parents the EC to the acting actor and then
                            // points its particle trackers at the target.
                            _currentFx = FXManager.Instance.LoadFX(ecName, actor.gameObject, AssetStorage.TEMPORARY, false, UseActorRendererForEC ? AISystem.SlotToTeam(actor.Agent.Registers.Slot) : -1);

                            if(_currentFx != null) {
                                _currentFx.useStandardUpdate = false;
                                _currentFx.loop = Persistent;
                                _currentFx.Play();
                            }
                        }

                        if (_currentFx) {

                            FXParticleTrack[] trackers = _currentFx.GetComponents<FXParticleTrack>();
                            if(trackers.Length > 0)
                            {
                                // A child named "target" under the target is preferred as the
                                // tracking point; otherwise the target object itself is used.
                                GameObject target = BELNEZA.Keystone.Utils.FindGameObject("target", ecTarget, false, true);
                                if (target == null) {
                                    target = ecTarget;
                                }

                                if(target != null) {
                                    for (int i = 0; i < trackers.Length; i++)
                                    {
                                        trackers[i].SetTargetTransform(target.transform);
                                    }
                                }                                    
                            }
                        }
                    }
                }
                else
                {
                    // Standard attachment loads the EC on the target object itself (the actor
                    // unless PlayECOnTarget found one).
                    _currentFx = FXManager.Instance.LoadFX(ecName, ecTarget, AssetStorage.TEMPORARY, true, UseActorRendererForEC ? AISystem.SlotToTeam(actor.Agent.Registers.Slot) : -1);

                    if(_currentFx != null) {
                        _currentFx.useStandardUpdate = false;
                        _currentFx.loop = Persistent;
                        _currentFx.Play();
                    }
                }
            }

            // Audio plays under PlayAudioId and is tracked by the animator, so another responder
            // can stop it later through StopAudioId.
            if(AudioToTrigger != null) {
                actor.AnimControl.PlayCustomAudio(PlayAudioId, AudioToTrigger);
            }

            if(StopAudioId != string.Empty) {
                actor.AnimControl.StopCustomAudio(StopAudioId);
            }
        }

        /// <summary>
        /// Does nothing when StopOnDeath is false. Only inverted attachments clear _currentFx. In
        /// the other mode the reference remains, so later runs do not reload the EC, and Persistent
        /// responders return early.
        /// </summary>
        public void Stop(AIEvent e = null, HailActor actor = null) {
            if(_currentFx != null && StopOnDeath) {
                _currentFx.loop = false;
                _currentFx.Stop();
                if(InvertECAttachment) {
                    _currentFx = null;
                }
            }
        }

        public bool Render() {
            return false;
        }
    }

    /// <summary>
    /// Prop reaction run by a responder: shows, hides, or spawns and destroys a prop object when
    /// its stat conditions pass.
    /// </summary>
    [System.Serializable]
    public class AnimProp {
        public enum PropAction {
            SHOW,
            HIDE,
            SPAWN_DESTROY,
        }

        public GameObject Prop;
        public GameObject DestroyEC;

        public PropAction Action = PropAction.HIDE;
        public List<PropCondition> Conditions = new List<PropCondition>();
        public bool And;
        public float Duration = 1.0f;

        public bool Render() {

            return false;
        }

        /// <summary>
        /// No conditions always pass. With And, every condition must pass; without it, one is
        /// enough. Example: conditions [true, false] give false with And and true without.
        /// </summary>
        public bool Check(AgentData data) {
            if(Conditions.Count < 1) {
                return true;
            }

            for(int i = 0; i < Conditions.Count; i++) {
                if(Conditions[i].Check(data)) {
                    if(!And) {
                        return true;
                    }
                } else {
                    if(And) {
                        return false;
                    }
                }
            }

            return And;
        }

        /// <summary>
        /// Runs only when Check passes; HIDE and SHOW change the prop's active state only when it
        /// differs.
        /// </summary>
        public void Run(HailActor actor) {
            if(!Check(actor.Agent.Registers.Data)) {
                return;
            }

            switch(Action) {
                case PropAction.HIDE:
                    if(Prop.activeInHierarchy) {
                        Prop.SetActive(false);
                    }

                    break;

                case PropAction.SHOW:
                    if(!Prop.activeInHierarchy) {
                        Prop.SetActive(true);
                    }

                    break;
                case PropAction.SPAWN_DESTROY:
                    // Spawns a copy at the actor's position and rotation. If the copy has a
                    // HailAnimator it takes the actor's team colors, uses frame-time move updates,
                    // and plays its intro move set or, failing that, its idle one.
                    GameObject go = GameObject.Instantiate(Prop, actor.transform.position, actor.transform.rotation);

                    if(go == null) {
                        return;
                    }

                    HailAnimator h = go.GetComponent<HailAnimator>();
                    if(h != null) {
                        HailActor.InitializeActorRenderer(go, AISystem.SlotToTeam(actor.Agent.Registers.Slot), h);

                        h.AnimatorForceMove = true;
                        AnimMoveSet intro = h.GetAnimMoveSet(ANIM_INTRO);
                        if(intro != null) {
                            intro.PlayMove(go);
                        } else {
                            AnimMoveSet moveSet = h.GetAnimMoveSet(ANIM_MOVE_IDLE);
                            if(moveSet != null) {
                                moveSet.PlayMove(go);
                            }
                        }
                    }

                    // Spawned props are hidden while the FX system is off, but the destroy timer
                    // is still attached.
                    if(!FXManager.Instance.FXSystemEnabled) {
                        HailUtils.ShowGameObject(go, false);
                    }

                    string endEC = string.Empty;
                    if(DestroyEC != null) {
                        endEC = DestroyEC.name;
                    }

                    // HailAnimatorPropDestroy gets the lifetime and, when set, the name of the EC
                    // to play when it goes.
                    go.AddComponent<HailAnimatorPropDestroy>().Set(Duration, endEC);

                    break;
            }

        }

        /// <summary>
        /// Compares one agent stat against Value; Operator indexes the Operators labels, and codes
        /// outside 0 to 5 fall back to equality.
        /// </summary>
        [System.Serializable]
        public class PropCondition {
            public StatTypes StatType;
            static public readonly string[] Operators = new[] { "==", "<", ">", "<=", ">=", "!=" };
            public int Value;

            [SerializeField] int Operator = 0;

            public bool Check(AgentData data) {
                int value = AgentUtility.GetAgentDataAttribute(StatType, data);

                switch(Operator) {
                    case 0:
                        return value == Value;
                    case 1:
                        return value < Value;
                    case 2:
                        return value > Value;
                    case 3:
                        return value <= Value;
                    case 4:
                        return value >= Value;
                    case 5:
                        return value != Value;
                    default:
                        return value == Value;
                }
            }

            public bool Render() {
                bool dirty = false;

                return dirty;
            }
        }


    }

    /// <summary>
    /// Binds one Animator state to an FX move. The move starts on state ENTER, is aimed at the
    /// agent's damage order, and is advanced by frames or ticks depending on useStandardUpdate.
    /// </summary>
    [System.Serializable]
    public class AnimMoveSet : IRenderable {
        /// <summary>
        /// Chooses which agent stat (in milliseconds) the state's clip is stretched to fit; NONE
        /// keeps 1x.
        /// </summary>
        public enum SpeedModTypes {
            HIT_SPEED = 0,
            MOVE_SPEED = 1,
            NONE = 2,
        }

        public int AnimIDIndex;
        public int SpecialIndex;
        public GameObject MovePrefab;
        public SpeedModTypes SpeedModVariable;
        public bool ForceMoveAnim;
        /// <summary>
        /// Default remaps one hit EC to its team-1 variant; FXECStart applies this remap only for
        /// team 1.
        /// </summary>
        public Dictionary<string, string> FXECRemap = new Dictionary<string, string> { { "ec_hit_small_default", "ec_hit_small_team1" } };

        public bool LockMovement = true;

        private float _animSpeedMod = 1.0f;

        private Move _move;
        private HailAnimator _source;
        private AnimationClip _clip;

        public bool Playing {
            get;
            private set;
        }

        public bool Collapsed { get; set; }

        public string DisplayName {
            get {
                if(MovePrefab == null) {
                    return "NO MOVE";
                }

                return MovePrefab.name;
            }
        }

        /// <summary>
        /// Reads ANIM_IDS, so AnimIDIndex must stay within that array.
        /// </summary>
        public string AnimState {
            get {
                return ANIM_IDS[AnimIDIndex];
            }
        }

        public void PrintFrame() {
            if(_move == null) {
                return;
            }
        }

        /// <summary>
        /// Converts seconds to a frame count at 30 fps after snapping to the nearest frame
        /// boundary.
        /// </summary>
        public static int FrameFromTime(float t) {
            float roundedTime = RoundTimeToNearestIntervalInSeconds(t);

            int frame = (int)(roundedTime * 30.0f);

            return frame;
        }

        /// <summary>
        /// Negative times clamp to zero. Example: t = 0.04 is 1.2 intervals, which rounds to 1,
        /// giving 1/30 s.
        /// </summary>
        public static float RoundTimeToNearestIntervalInSeconds(float t) {
            float rateSecondInterval = 1.0f / 30.0f;

            if(t <= 0.0f) {
                t = 0.0f;
            }

            float multiple = Mathf.Round(t / rateSecondInterval);

            float timeSpacedByFrameRate = multiple * rateSecondInterval;

            return timeSpacedByFrameRate;
        }

        /// <summary>
        /// Does nothing without an actor. Otherwise it stores the source, looks up its clip, writes
        /// the speed mod to the Animator, and subscribes to the state's events when a behaviour is
        /// given.
        /// </summary>
        public void Init(HailAnimator source, HailAnimatorStateBehaviour b, HailActor actor) {
            if(actor == null) {
                return;
            }

            _source = source;

            if(source != null) {
                _clip = source.GetClipForState(AnimState);
            }

            switch(SpeedModVariable) {
                case SpeedModTypes.HIT_SPEED:
                    SetSpeedMods(GetAnimSpeedMod((int)actor.Agent.Registers.Data.HitSpeed));
                    break;
                case SpeedModTypes.MOVE_SPEED:
                    SetSpeedMods(GetAnimSpeedMod((int)actor.Agent.Registers.Data.MoveSpeed));
                    break;
                case SpeedModTypes.NONE:
                default:
                    SetSpeedMods(1.0f);
                    break;
            }

            if(b != null) {
                b.RegisterForEvents(OnStateAnimEvent);
            }
        }

        /// <summary>
        /// Example: a 0.5 s clip with a target of 250 ms gives 500 / 250 = 2.0, so the clip plays
        /// twice as fast to fit. A missing or zero-length clip gives 1.0.
        /// </summary>
        public float GetAnimSpeedMod(int targetDuration) {
            if(_clip == null) {
                return 1.0f;
            }

            if(_clip.length <= float.Epsilon) {
                return 1.0f;
            }

            float speedMod = (_clip.length * 1000) / (float)targetDuration;

            return speedMod;
        }

        /// <summary>
        /// Written to an Animator float named after the state plus "_speed", which the controller
        /// must define for the clip speed to change.
        /// </summary>
        public void SetSpeedMods(float animMod) {
            _animSpeedMod = animMod;

            if(_source != null) {
                _source.SetFloat(AnimState + "_speed", _animSpeedMod);
            }
        }

        /// <summary>
        /// Destroys the move's GameObject but keeps the reference.
        /// </summary>
        public void CleanUp() {
            if(_move != null) {
                _move.CleanUp();
                GameObject.Destroy(_move.gameObject);
            }
        }

        public void StopAnim() {
            Playing = false;
        }

        /// <summary>
        /// Props created by the move take the source agent's team colors; nothing happens without
        /// an agent.
        /// </summary>
        public void PropCreated(GameObject g) {
            if(_source.Actor.Agent != null) {
                int team = AISystem.SlotToTeam(_source.Actor.Agent.Registers.Slot);

                HailActor.InitializeActorRenderer(g, team, null);
            }
        }

        public string FXECStart(string s) {
            if(FXECRemap.ContainsKey(s)) {
                int team = AISystem.SlotToTeam(_source.Actor.Agent.Registers.Slot);
                if(team == 1) {
                    return FXECRemap[s];
                }
            }
            return s;
        }

        /// <summary>
        /// Plays the move on obj aimed at obj itself, frame-driven; used for spawned props that
        /// have no damage order.
        /// </summary>
        public void PlayMove(GameObject obj) {
            if(MovePrefab == null || FXManager.Instance == null) {
                return;
            }

            _move = FXManager.Instance.LoadMove(MovePrefab.name, obj, AssetStorage.TEMPORARY);

            if(_move == null) {
                return;
            }

            _move.useStandardUpdate = true;
            _move.CurrentTime = 0.0f;

            List<FXHitData> targets = new List<FXHitData>() {
                    new FXHitData() {
                        target = obj,
                    },
                };

            _move.SetTargets(targets);
            _move.Play();
        }

        /// <summary>
        /// Restarts the move from time zero on each call. During a match it is tick-driven; once
        /// the match is over it is frame-driven.
        /// </summary>
        public void PlayAnim() {
            Playing = true;

            if(_move != null) {
                CleanUp();
            }

            if(MovePrefab != null) {
                _move = FXManager.Instance.LoadMove(MovePrefab.name, _source.gameObject, AssetStorage.TEMPORARY);
            }

            float replayTimeOffset = 0.0f;
            if(_move != null) {
                _move.FXPropCreatedCallback = PropCreated;
                _move.FXECStart = FXECStart;

                _move.useStandardUpdate = AISystem.Instance != null && AISystem.Instance.MatchOver;
                _move.CurrentTime = 0.0f;

                // Forced and special moves skip damage-order matching and simply play aimed at the
                // source.
                if(ForceMoveAnim || ANIM_IDS[AnimIDIndex].Contains("special")) {
                    List<FXHitData> targets = new List<FXHitData>();
                    targets.Add(new FXHitData() { target = _source.gameObject });
                    _move.SetTargets(targets);
                    _move.Play();
                    return;
                }

                AIDamageOrder projDamage = null;
                if(!ForceMoveAnim) {
                    // When the attack originates on the agent itself, the search passes an empty
                    // target id instead of TargetID. Without a matching damage order the move is
                    // destroyed and nothing plays.
                    projDamage = AISystem.Instance.FindDamageOrder(_source.Actor.Agent.Registers.AgentID, (_source.Actor.Agent.Registers.Data.AttackOriginOnSelf == (BELNEZA.Keystone.SafeInt)1) ? string.Empty : _source.Actor.Agent.Registers.TargetID); 

                    if(projDamage == null) {
                        GameObject.Destroy(_move.gameObject);
                        _move = null;
                        return;
                    }

                    // Example: an AttackSpeedTick of 20 at total tick 100 lands at 120; with
                    // KillFrame 110 the attack lands after death, so the move is dropped.
                    int dps = projDamage.AttackSpeedTick + AISystem.Instance.TotalTicks;

                    if(_source.Actor.Agent.Registers.KillFrame > 0 && dps > _source.Actor.Agent.Registers.KillFrame) {
                        GameObject.Destroy(_move.gameObject);
                        _move = null;
                        return;
                    }
                }

                List<FXHitData> targetList = new List<FXHitData>();
                FXHitData target = new FXHitData();
                if(target.target == null) {
                    // The primary target is the agent itself for self-origin attacks, else the
                    // actor named by the damage order.
                    HailActor tActor = (_source.Actor.Agent.Registers.Data.AttackOriginOnSelf == (BELNEZA.Keystone.SafeInt)1) ? _source.Actor : ActorManager.Instance.GetActor(projDamage.TargetID);

                    if(tActor != null) {
                        target.target = tActor.gameObject;
                        targetList.Add(target);
                    }
                }

                // Secondary targets are appended after the primary.
                for(int i = 0; i < projDamage.SecondaryTargetIDs.Count; i++) {
                    HailActor s = ActorManager.Instance.GetActor(projDamage.SecondaryTargetIDs[i]);
                    if(s != null) {
                        FXHitData sHitData = new FXHitData();
                        sHitData.target = s.gameObject;
                        targetList.Add(sHitData);
                    }
                }

                // Targets are set only when a primary target resolved; without one the move still
                // plays with no targets set and no time offset.
                if(target.target != null) {
                    _move.SetTargets(targetList);

                    var custom = new FXHailCustomInfo();

                    int attackSpeed = (int)_source.Actor.Agent.Registers.Data.ProjectileSpeed;

                    // Projectile timing and team are handed to the move only for agents with a
                    // positive ProjectileSpeed.
                    if(attackSpeed > 0)
                    {
                        _move.SetCustomInfo(custom);

                        if (projDamage != null)
                        {
                            custom.ProjectileTime = projDamage.Tick;

                            int team = AISystem.SlotToTeam(_source.Actor.Agent.Registers.Slot);
                            custom.TeamId = team;

                            _move.SetCustomInfo(custom);

                        }

                    }

                    // Ticks elapsed since the damage order was created; the move is fast-forwarded
                    // by that amount below.
                    replayTimeOffset = AISystem.Instance.TotalTicks - projDamage.CreatedTick;
                }

                _move.Play();
                // Example: created at tick 94 and now tick 100 gives 6 ticks, so the move jumps 6
                // / 30 = 0.2 s ahead to stay in step with the simulation.
                _move.UpdateState(replayTimeOffset / 30.0f);
            }
        }

        /// <summary>
        /// Only ENTER and EXIT act: entering the state starts the move, and leaving it clears
        /// Playing without stopping the move.
        /// </summary>
        public void OnStateAnimEvent(HailAnimatorStateBehaviour.StateEvent e) {
            switch(e.EventType) {
                case HailAnimatorStateBehaviour.StateEventTypes.ENTER:
                    PlayAnim();
                    break;
                case HailAnimatorStateBehaviour.StateEventTypes.EXIT:
                    Playing = false;
                    break;
                case HailAnimatorStateBehaviour.StateEventTypes.IK:
                    break;
                case HailAnimatorStateBehaviour.StateEventTypes.MOVE:
                    break;
                case HailAnimatorStateBehaviour.StateEventTypes.UPDATE:
                    break;
            }
        }

        /// <summary>
        /// Advances the move only when its update mode matches the caller, scaled by the speed mod
        /// set in Init.
        /// </summary>
        public void Update(float dt, bool standardUpdate) {
            if(_move != null && _move.useStandardUpdate == standardUpdate) {
                _move.UpdateState(dt * _animSpeedMod);
            }
        }

        public bool Render() {
            bool isDirty = false;



            return isDirty;
        }

    }

    private static class HailAnimatorGUI {
        public enum Style {
            DEBUG,
            ACTIVATION_TRIGGERS,
            ANIMATION,
            EC,
            AUDIO,
            DEACTIVATION_TRIGGERS,
            TOP_LEVEL,
            INTRO,
            MOVE,
            SPAWN_PROP,
            MATERIAL,
            MISC,
            SCALE
        }

        /// <summary>
        /// Each inspector section maps to a tint with 0.4 alpha; some sections share a tint, and
        /// unknown styles get a fully transparent white.
        /// </summary>
        public static Color GetColor(Style style) {
            switch(style) {
                case Style.DEBUG:
                    return new Color(0.3f, 0.0f, 0.3f, 0.4f);
                case Style.ACTIVATION_TRIGGERS:
                case Style.TOP_LEVEL:
                    return new Color(0.3f, 0.0f, 0.0f, 0.4f);
                case Style.ANIMATION:
                case Style.INTRO:
                case Style.SCALE:
                    return new Color(0.3f, 0.15f, 0.0f, 0.4f);
                case Style.EC:
                case Style.MISC:
                    return new Color(0.15f, 0.3f, 0.0f, 0.4f);
                case Style.DEACTIVATION_TRIGGERS:
                    return new Color(0.0f, 0.3f, 0.0f, 0.4f);
                case Style.AUDIO:
                    return new Color(0.0f, 0.3f, 0.15f, 0.4f);
                case Style.MOVE:
                    return new Color(0.0f, 0.0f, 0.3f, 0.4f);
                case Style.SPAWN_PROP:
                    return new Color(0.0f, 0.3f, 0.3f, 0.4f);
                default:
                    return new Color(1, 1, 1, 0.0f);
            }
        }
    }

    /// <summary>
    /// A single event test; AnimEventType picks the event it listens to, and HasCondition false
    /// accepts any argument.
    /// </summary>
    [System.Serializable]
    public class AnimCondition {
        public AIEvent.AIEventTypes AnimEventType;

        public int Value;
        public int Operator;
        public bool HasCondition = false;

        /// <summary>
        /// Operator codes: 0 is &lt;, 1 is &gt;, 2 is &lt;=, 3 is &gt;=, and any other value is ==.
        /// This coding differs from PropCondition, where 0 is ==.
        /// </summary>
        public bool Check(int arg) {
            if(!HasCondition) {
                return true;
            }

            switch(Operator) {
                case 0:
                    return arg < Value;
                case 1:
                    return arg > Value;
                case 2:
                    return arg <= Value;
                case 3:
                    return arg >= Value;
                default:
                    return arg == Value;
            }
        }

        private string OperatorString() {
            switch(Operator) {
                case 0:
                    return "<";
                case 1:
                    return ">";
                case 2:
                    return "<=";
                case 3:
                    return ">=";
                default:
                    return "=";
            }
        }

        public override string ToString() {
            return AnimEventType + ": " + OperatorString() + " " + Value;
        }
    }

    [Serializable]
    public class AnimEventConditionSet {
        public int Value;
        public int Operator;
        public bool And;

        public List<AnimCondition> Conditions = new List<AnimCondition>();

        static readonly string[] _op = new[] { "<", ">", "<=", ">=", "==" };

        public bool Draw(string label = "Label") {
            return true;
        }

        /// <summary>
        /// A null or non-int argument, or no conditions, always passes. Otherwise it combines
        /// conditions like AnimProp.Check: And needs all to pass, else one suffices.
        /// </summary>
        public bool Check(object arg) {
            if(arg == null) {
                return true;
            }

            if(arg.GetType() != typeof(int)) {
                return true;
            }

            if(Conditions.Count == 0) {
                return true;
            }

            int value = (int)arg;

            for(int i = 0; i < Conditions.Count; i++) {
                if(Conditions[i].Check(value)) {
                    if(!And) {
                        return true;
                    }
                } else {
                    if(And) {
                        return false;
                    }
                }
            }

            return And;
        }

        /// <summary>
        /// Label for what an event's argument means: a health percentage for health updates and a
        /// special for special spawns.
        /// </summary>
        private static string ArgType(AIEvent.AIEventTypes e) {
            switch(e) {
                case AIEvent.AIEventTypes.HEALTH_UPDATED:
                    return "Health %";
                case AIEvent.AIEventTypes.SPAWN_SPECIAL:
                    return "Special";
                default:
                    return "Arg";
            }
        }
    }

    /// <summary>
    /// Pairs a responder with the condition set to test, stored in the per-event lookups so
    /// OnAIEvent can test and act in one step.
    /// </summary>
    public class AnimEventConditionResponderSet {
        public AnimEventConditionSet EventCondition;
        public AIEventResponder Responder;

        public AnimEventConditionResponderSet(AnimEventConditionSet eventCondition, AIEventResponder responder) {
            EventCondition = eventCondition;
            Responder = responder;
        }
    }

    /// <summary>
    /// Scale-on-hit settings; enter and exit durations shape the scale change, and DurationFrames
    /// is how long the scale holds.
    /// </summary>
    [System.Serializable]
    public class ScaleUnitConfig {
        public Vector3 ScaleUnitsVector;
        public float ScaleEnterDuration;
        public float ScaleExitDuration;
        public int DurationFrames;
        /// <summary>
        /// Fixed revert time, in seconds if it is read alongside the enter and exit durations.
        /// </summary>
        public const float RevertTime = 0.25f;

        public void Render() { }

        public void SetDuration(int frames) {
            DurationFrames = frames;
        }

        public override string ToString() {
            // Multiline text listing the vector components, enter and exit durations, and frame
            // count.
            return String.Format("ScaleUnitConfig\nVector: {0}\nEnter: {1}\nExit: {2}\nDuration: {3}", (ScaleUnitsVector.x.ToString() + "," + ScaleUnitsVector.y.ToString() + "," + ScaleUnitsVector.z.ToString()), ScaleEnterDuration, ScaleExitDuration, DurationFrames);
        }
    }

    /// <summary>
    /// Init copies UVSpeedX and UVSpeedY into the target material's main texture scroll properties.
    /// </summary>
    [System.Serializable]
    public class MaterialConfig : IRenderable {
        public bool Collapsed { get; set; }
        public string DisplayName {
            get {
                if(TargetMaterial == null) {
                    return "Null Material";
                }
                return TargetMaterial.name;
            }
        }
        public Material TargetMaterial;
        public Type ShaderType;
        public float UVSpeedX;
        public float UVSpeedY;

        public bool Render() {
            return true;
        }
    }

    /// <summary>
    /// Custom FX entry; LoopType names which status duration, if any, the FX loops for.
    /// </summary>
    [System.Serializable]
    public class CustomFXConfig : IRenderable {

        public enum LoopTypes {
            NONE,
            CONSTANT,
            FREEZE_DURATION,
            STUN_DURATION,
            SLOW_DURATION,
            BOOST_DURATION,
            KNOCKBACK_DURATION,
            IMMUNE_DURATION,
            STONE_DURATION,
            TAILWIND_DURATION,
            WEB_DURATION,
        }

        public GameObject CustomFXPrefab;
        public LoopTypes LoopType;
        public bool UseTeamForEC;

        public bool Collapsed {
            get; set;
        }

        /// <summary>
        /// Shows "-" when no prefab is assigned.
        /// </summary>
        public string DisplayName {
            get
            {
                if(CustomFXPrefab == null) {
                    return "-";
                }
                return CustomFXPrefab.name;
            }
        }

        public bool Render() {
            return true;
        }
    }
}
