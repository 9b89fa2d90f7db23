/*
 * Drives the on-screen body of one AI agent: Init binds the component to an AIAgent, registers it
 * for that agent's AI events, and adds the health bar, agro marker and FX tracker. Each frame
 * Update calls UpdateActor, which reads grid position and target from the agent's registers, eases
 * the transform toward that position and turns it, or for objectives and move types up to TURRET
 * only aims the cannon part. OnAIEvent turns simulation events into animator parameters, audio,
 * callouts and the _attacking and Moving flags that UpdateActor reads. Persistent FX and scale
 * coroutines follow register counters and AI ticks rather than real time, and Kill tears
 * everything down.
 */
using System.Collections;
using Hail.UI;
using BELNEZA;
using BELNEZA.Client;
using BELNEZA.Keystone;
using BELNEZA.Simulation;
using UnityEngine;

public class HailActor : MonoBehaviour, IAIEventListener
{
    public Texture HealthBar;

    private Vector3 _target;
    private Vector3 _movePosition;
    private float _prevHealth;

    /// <summary>
    /// Pooled health bar; null for obstacles and later move types, and again after Kill, so every
    /// use checks it.
    /// </summary>
    private HealthBarBaseController _bar;
    /// <summary>
    /// Only added for team 1 non-obstacle actors, so for everyone else the agro calls do nothing.
    /// </summary>
    private HailAgro _hailAgro;

    /// <summary>
    /// Grid destination from the latest MOVE event; -1 until the first MOVE arrives.
    /// </summary>
    private int _lastX = -1;
    private int _lastY = -1;

    private Animator _animator;
    private HailKeyframeAnimator _kf;

    /// <summary>
    /// Set by Init; most members read Agent.Registers without a check, so Init must run before
    /// updates or events.
    /// </summary>
    public AIAgent Agent { get; private set; }
    public bool Active { get; private set; }
    public bool Moving { get; private set; }

    private bool deployed;
    /// <summary>
    /// Set by ATTACK and CHARGE_HIT, cleared by ATTACK_END, ATTACK_COMPLETE, IDLE and MOVE;
    /// UpdateActor uses it to choose target-facing over heading-smoothing.
    /// </summary>
    private bool _attacking;
    /// <summary>
    /// Ring-buffer slot in _avgDirections that UpdateActor writes this frame.
    /// </summary>
    private int _avgDirIndex;

    public Vector3 MovePosition
    {
        get { return _movePosition; }
    }

    public HailAnimator AnimControl { get; private set; }
    public HailKeyframeAnimator KeyframeAnimator { get; private set; }
    public HailFXStateTracker HailFXStateTracker { get; private set; }
    public HealthBarBaseController HealthBarController { get { return _bar; } }

    private Transform _transform;

    /// <summary>
    /// Height and speed handed to QuickLerp when SpawnLerp drops the actor in.
    /// </summary>
    private float _dropHeight = 3.0f;

    private float _dropSpeed = 0.13f;

    /// <summary>
    /// Config of the current looping persistent FX; Update clears it once its register counter
    /// reaches zero.
    /// </summary>
    private HailAnimator.CustomFXConfig _persistentFXConfig;
    private FX _persistentFX;

    /// <summary>
    /// Last ten facing samples, averaged by UpdateActor to smooth turning; the divisor there is
    /// tied to this length.
    /// </summary>
    private Vector3[] _avgDirections = new Vector3[10];

    /// <summary>
    /// World-unit lift above the actor for UI anchoring, then a further UI-space lift for the mana
    /// callout.
    /// </summary>
    private float _WorldUnitUIYOffset = 4f;
    private float _ManaUsedYOffset = 1f;

    /// <summary>
    /// Seconds since the turret lost its target, compared with _rotationDelay before swinging back.
    /// </summary>
    private float _rotationTimer;
    private float _rotationDelay;
    /// <summary>
    /// Multiplier on the turret aim rate; stays 1 unless AnimControl supplies a value in Init.
    /// </summary>
    private float _rotationSpeed = 1f;

    /// <summary>
    /// Part rotated toward targets; while null UpdateBuilding does nothing.
    /// </summary>
    private GameObject _cannonBase;

    /// <summary>
    /// Caches components; KeyframeAnimator and _kf refer to the same component.
    /// </summary>
    public void Awake()
    {
        AnimControl = GetComponent<HailAnimator>();
        KeyframeAnimator = GetComponent<HailKeyframeAnimator>();
        _animator = GetComponent<Animator>();
        _kf = GetComponent<HailKeyframeAnimator>();
        _transform = GetComponent<Transform>();
    }

    /// <summary>
    /// Puts each non-particle renderer of g on the Character layer with its team material,
    /// disabling renderers when the animator starts hidden. Afterwards a HailActor with a
    /// non-positive Objective is moved onto the DoNotRender layers while the FX system is disabled.
    /// When g carries a HailActor, its Agent must already be set because Registers is read
    /// unchecked.
    /// </summary>
    public static void InitializeActorRenderer(GameObject g, int team, HailAnimator anim = null)
    {
        // Passing true also collects renderers on inactive children, so parts enabled later still
        // get the team material.
        Renderer[] allRenderers = g.GetComponentsInChildren<Renderer>(true);
        string layerName = "Character";
        int layer = LayerMask.NameToLayer(layerName);

        foreach (Renderer r in allRenderers)
        {
            //if the renderer is supposed to be turned off, turn off the renderer
            if (anim && anim.StartHidden)
            {
                r.enabled = false;
            }

            //if it's a ParticleSystem or ParticleRender, skip switching layers/materials
            if (r.gameObject.GetComponent<ParticleSystem>() != null)
            {
                // Particle renderers keep their own layer and material; only the StartHidden step
                // above applies to them.
                continue;
            }
            else if (r.GetType() == typeof(ParticleRenderer))
            {
                continue;
            }

            r.gameObject.layer = layer;
            MaterialOverrideMixer.SetTeam(r, team);
        }
        HailActor actor = g.GetComponent<HailActor>();
        if (actor != null && actor.Agent.Registers.Objective <= 0 && !FXManager.Instance.FXSystemEnabled)
        {
            // Renderers on Character, including those just assigned, go to DoNotRenderCharacter
            // and the rest to DoNotRender, the same mapping ToggleRenders(false) uses, so
            // ToggleRenders(true) can bring them back.
            for (int i = 0; i < allRenderers.Length; i++)
            {
                if (allRenderers[i].gameObject.layer == LayerMask.NameToLayer("Character"))
                {
                    allRenderers[i].gameObject.layer = LayerMask.NameToLayer("DoNotRenderCharacter");
                }
                else
                {
                    allRenderers[i].gameObject.layer = LayerMask.NameToLayer("DoNotRender");
                }
            }
        }
    }

    /// <summary>
    /// Binds this component to agent and builds its helpers; needs Awake to have run because it
    /// uses AnimControl.
    /// </summary>
    public void Init(AIAgent agent)
    {
        Agent = agent;
        if (Agent.Registers.Data.MoveType == Data.MoveTypes.TURRET)
        {
            // The aim part is found by child name, falling back to cannonpivot; if neither exists
            // _cannonBase stays null.
            _cannonBase = Utils.FindGameObject("cannonbase", this.gameObject);
            if (_cannonBase == null)
            {
                _cannonBase = Utils.FindGameObject("cannonpivot", this.gameObject);
            }
        }
        int team = AISystem.SlotToTeam(agent.Registers.Slot);
        Agent = agent;
        if (AnimControl != null)
        {
            AnimControl.Init(this);

            // An active RotateObjectOnTarget from the animator overrides the name lookup, for any
            // move type, not only turrets.
            if (AnimControl.RotateObjectOnTarget != null && AnimControl.RotateObjectOnTarget.activeInHierarchy)
            {
                _cannonBase = AnimControl.RotateObjectOnTarget;
            }
            _rotationDelay = AnimControl.RotationDelay;
            _rotationSpeed = AnimControl.RotationSpeed;
        }
        // Runs after Agent and AnimControl.Init because it reads Agent.Registers.Objective and the
        // animator's StartHidden.
        InitializeActorRenderer(gameObject, team, AnimControl);

        AIEventManager.Instance.RegisterAgentEvents(agent, this);

        // Seeds the eased target with the spawn spot; UpdateActor recomputes it from the registers
        // every frame.
        _movePosition = transform.position;

        // ignore creating healthbar for non-hp objects
        if (Agent.Registers.Data.MoveType < Data.MoveTypes.OBSTACLE)
        {
            int shield = (int)Agent.Registers.Data.Shield;
            int health = (int)Agent.Registers.Data.Health;
            _bar = BattleHudManager.Instance.AddHealthBar(this, health, shield, (HailGame.PlayerTags)AISystem.SlotToTeam(agent.Registers.Slot));
        }

        // aggro the original characters
        if (team == 1 && Agent.Registers.Data.MoveType != Data.MoveTypes.OBSTACLE)
            _hailAgro = gameObject.AddComponent<HailAgro>();
        // Added on every actor, so StartAgro and ApplyPersistent use it directly once Init has
        // run.
        HailFXStateTracker = gameObject.AddComponent<HailFXStateTracker>();
        HailFXStateTracker.Setup(team);
        // Objective units move the marker's offset from its default 0.1 to -0.2.
        if(_hailAgro != null && agent.Registers.Objective > 0)
            _hailAgro.SetOffset(-0.2f);
    }

    /// <summary>
    /// Ends ScaleRoutine and ResetScale when the object goes away, since both keep writing to
    /// transform.
    /// </summary>
    void OnDestroy()
    {
        //stop any coroutines
        StopAllCoroutines();
    }

    /// <summary>
    /// Shows the agro marker and plays the HIT state for this actor's team; does nothing for actors
    /// without a HailAgro.
    /// </summary>
    public void StartAgro()
    {
        if (_hailAgro != null && Agent != null)
        {
            _hailAgro.StartAgro();
            int team = AISystem.SlotToTeam(Agent.Registers.Slot);
            HailFXStateTracker.Play(HailFXStateTracker.FXStateType.HIT, team);
        }
    }

    public void StartHighlight()
    {
        // Highlight is suppressed while the agro marker is showing, and it plays with team 0
        // whatever the actor's own team.
        if (_hailAgro != null && _hailAgro.Enabled())
            return;

        if (HailFXStateTracker)
        {
            HailFXStateTracker.Play(HailFXStateTracker.FXStateType.HIGHLIGHT, 0);
        }
    }

    /// <summary>
    /// Moves renderers between visible and hidden layers. Hiding maps Character to
    /// DoNotRenderCharacter and everything else to DoNotRender; showing maps them back to Character
    /// and Default, so a renderer that started on any other layer comes back on Default after a
    /// hide and show.
    /// </summary>
    public void ToggleRenders(bool show)
    {
        Renderer[] allRenderers = gameObject.GetComponentsInChildren<Renderer>(true);

        foreach (Renderer r in allRenderers)
        {
            if (show)
            {
                //if the FX system is enabled, and have we already moved this object
                //we can just check if the layer is on if the layer is DoNotRenderCharacter
                //set it back to character if render mode is character or default
                if (r.gameObject.layer == LayerMask.NameToLayer("DoNotRenderCharacter"))
                {
                    r.gameObject.layer = LayerMask.NameToLayer("Character");
                }
                else if (r.gameObject.layer == LayerMask.NameToLayer("DoNotRender"))
                {
                    r.gameObject.layer = LayerMask.NameToLayer("Default");
                }
            }
            else
            {
                //if we are switching to don't render.
                if (r.gameObject.layer == LayerMask.NameToLayer("Character"))
                {
                    r.gameObject.layer = LayerMask.NameToLayer("DoNotRenderCharacter");
                }
                else
                {
                    r.gameObject.layer = LayerMask.NameToLayer("DoNotRender");
                }
            }
        }
    }

    /// <summary>
    /// Immediately sets the unit's position to that of their agent's registers. USE WITH CAUTION
    /// </summary>
    public void UpdateActorPositionImmediate()
    {
        // Snaps to the register cell, skipping UpdateActor's easing, and keeps the current height
        // in place of PositionToWorld's y.
        IntVector2 agentPos = new IntVector2(Agent.Registers.PosX, Agent.Registers.PosY);
        HailGame.PositionToWorld(agentPos, out _movePosition);
        _movePosition.y = transform.position.y;
        transform.position = _movePosition;
    }

    /// <summary>
    /// Aims _cannonBase at the current target, or after losing it waits _rotationDelay seconds and
    /// swings it back to the body's rotation.
    /// </summary>
    private void UpdateBuilding(float dt)
    {
        if (_cannonBase != null)
        {
            HailActor target = ActorManager.Instance.GetActor(Agent.Registers.TargetID);
            if (target != null)
            {
                var direction = (target.transform.position - _transform.position);
                // Y is set to the actor's own world height, not zero, before building the look
                // rotation.
                direction = new Vector3(direction.x, this.transform.position.y, direction.z);
                var look = Quaternion.LookRotation(direction, Vector3.up);
                // Turns at up to 800 degrees per second times _rotationSpeed, and holds the return
                // timer at zero while a target exists.
                _cannonBase.transform.rotation = Quaternion.RotateTowards(_cannonBase.transform.rotation, look, dt * 800.0f * _rotationSpeed);
                _rotationTimer = 0.0f;
            }
            else
            {
                // With _rotationDelay 0.5 and dt 0.1 the timer reads 0, 0.1 … 0.4 on the first
                // five frames without a target, all below the delay, so the swing back starts on
                // the sixth frame.
                bool canTurnBack = true;
                if (_rotationDelay > 0.0f)
                {
                    if (_rotationTimer < _rotationDelay)
                        canTurnBack = false;
                    _rotationTimer += dt;
                }

                float angle = Quaternion.Angle(_cannonBase.transform.rotation, _transform.rotation);
                if(angle <= 1.0f)//if the angle is already so close we don't need to rotate to it keep rotation timer 0
                {
                    _rotationTimer = 0.0f;
                }


                if (canTurnBack)
                {
                    // Returns at a fixed 40 degrees per second, not scaled by _rotationSpeed.
                    _cannonBase.transform.rotation = Quaternion.RotateTowards(_cannonBase.transform.rotation, _transform.rotation, dt * 40.0f);
                }
            }
        }
    }

    /// <summary>
    /// Per-frame motion from the agent's registers: eases toward the grid position, then either
    /// spins a rotation object or, for COMBAT agents, turns toward a smoothed heading or the attack
    /// target.
    /// </summary>
    public void UpdateActor(float dt)
    {
        if (Agent == null || Agent.Registers == null || Agent.Registers.Data == null)
            return;

        // Objectives and move types ordered at or below TURRET never translate; they only aim
        // through UpdateBuilding.
        if (Agent.Registers.Objective > 0 || Agent.Registers.Data.MoveType <= Data.MoveTypes.TURRET)
        {
            UpdateBuilding(dt);
            return;
        }

        IntVector2 agentPos = new IntVector2(Agent.Registers.PosX, Agent.Registers.PosY);
        HailGame.PositionToWorld(agentPos, out _movePosition);
        _movePosition.y = _transform.position.y;

        Vector3 translation = _movePosition - _transform.position;

        // Moves a fraction dt × CurrentGridSpeed × 0.2 of the remaining gap each frame, so motion
        // slows on approach. E.g. gap 2 units, dt 0.02, speed 10: fraction 0.04, step 0.08 units.
        translation = ((dt * translation) * (float)Agent.Registers.CurrentGridSpeed * 0.2f);
        _transform.position += translation;

        //if this actor has a rotation object, just rotate it independently of the move direction
        if (AnimControl != null && AnimControl.AlwaysRotate && AnimControl.RotationObject != null)
        {
            //0-359
            Vector3 rotation = new Vector3();
            rotation.y = AnimControl.RotationObject.transform.localEulerAngles.y;
            // Adds RotationSpeed full turns per second; the return skips the facing code, so such
            // actors never turn their body.
            rotation.y += dt * AnimControl.RotationSpeed * 360.0f;
            AnimControl.RotationObject.transform.localEulerAngles = rotation;
            return;
        }
        if (Agent.Registers.Data.AgentType != Data.AgentTypes.COMBAT)
        {
            return;
        }
        // The slot is advanced before averaging, so the average still holds the old sample in the
        // slot about to be overwritten.
        if (++_avgDirIndex >= _avgDirections.Length)
            _avgDirIndex = 0;
        Vector3 avgDir = Vector3.zero;

        for (int i = 0; i < _avgDirections.Length; i++)
            avgDir += _avgDirections[i];
        // Divides by 10 to match the array length; zero slots from startup count toward the mean
        // and only shorten the vector.
        avgDir = avgDir / 10.0f;

        if (_attacking == false) // Not attacking
        {
            // Now let's face the direction we're heading
            if (avgDir.sqrMagnitude > 0.0f && Moving)
            {
                // Set the average direction to the facing
                Vector3 newFacing = new Vector3(Agent.Registers.MoveX, transform.position.y, Agent.Registers.MoveY);
                // Stores the MoveX and MoveY registers with the actor's height as y; the turn this
                // frame uses the average, so a new heading takes over gradually across the ten
                // samples.
                _avgDirections[_avgDirIndex] = newFacing;

                var look = Quaternion.LookRotation(avgDir, Vector3.up);
                _transform.rotation = Quaternion.RotateTowards(_transform.rotation, look, dt * 200.0f);
            }
            else
            {
                // While standing still the current forward is fed in, so the average drifts toward
                // the present facing.
                _avgDirections[_avgDirIndex] = _transform.forward;
            }
        }
        else // Attacking
        {
            HailActor target = ActorManager.Instance.GetActor(Agent.Registers.TargetID);
            if (target != null)
            {
                //ignore z axis
                var direction = (target._transform.position - _transform.position);
                // Target direction with y replaced by own height, as in UpdateBuilding, fed into
                // the same smoothing buffer.
                direction = new Vector3(direction.x, _transform.position.y, direction.z);
                _avgDirections[_avgDirIndex] = direction;

                // Faces the target at up to 800 degrees per second, but holds rotation while
                // KnockbackCount is non-zero.
                if (avgDir.sqrMagnitude > 0.0f && Agent.Registers.KnockbackCount == 0)
                {
                    var look = Quaternion.LookRotation(avgDir, Vector3.up);
                    _transform.rotation = Quaternion.RotateTowards(_transform.rotation, look, dt * 800.0f);
                }
            }
        }
    }

    public void UpdateTicks(float dt)
    {
    }

    /// <summary>
    /// Runs motion, then drops the looping persistent FX once its register counter reaches zero,
    /// which also lets ApplyPersistent accept any new loop.
    /// </summary>
    public void Update()
    {
        UpdateActor(Time.deltaTime);

        if (_persistentFXConfig != null &&
            GetLoopFXDuration(_persistentFXConfig.LoopType) == 0)
        {
            if (_persistentFX != null)
            {
                _persistentFX.loop = false;
                _persistentFX.Stop();
                _persistentFX = null;
            }
            _persistentFXConfig = null;
        }
    }

    private void Rotate()
    {
    }

    private void Move()
    {
    }

    /// <summary>
    /// Plays the default footstep noise.
    /// For locations that should have specific footstep noises, the audio should be redefined in the AudioManager instead of using this function
    /// </summary>
    public void Playfootstep()
    {
        // Plays only while the AI system exists and is ticking.
        if (AISystem.Instance != null && AISystem.Instance.ShouldTick)
        {
            AudioManager.Instance.PlayMovementAudio(Agent.DataID);
        }
    }

    /// <summary>
    /// Uses HailAnimator when present, otherwise stops the keyframe animator.
    /// </summary>
    public void FreezeAnimation()
    {
        if (AnimControl != null)
        {
            AnimControl.FreezeAnimation();
        }
        else if (KeyframeAnimator != null)
        {
            KeyframeAnimator.Stop();
        }
    }

    /// <summary>
    /// Plays a buff or debuff FX from config. A looping config stays as the persistent loop until
    /// its register counter runs out; a one-shot config plays once.
    /// </summary>
    public void ApplyPersistent(HailAnimator.CustomFXConfig config)
    {
        // Rejects obstacles and later move types, null configs, and looping types whose counter is
        // already zero, which Update would clear at once.
        if (Agent.Registers.Data.MoveType >= Data.MoveTypes.OBSTACLE ||
            config == null ||
            (config.LoopType > HailAnimator.CustomFXConfig.LoopTypes.NONE &&
            GetLoopFXDuration(config.LoopType) == 0))
        {
            return;
        }

        //Don't let buffs and debuffs play on heroes you don't control
        if (Agent.Registers.ProgramIndex != (int)Data.ProgramIndexes.CONTROLLED)
        {
            return;
        }

        bool looping = !(config.LoopType == HailAnimator.CustomFXConfig.LoopTypes.NONE);

        //if we are setting a looping effect, we need to override the existing loop if it's shorter
        if (looping)
        {
            // A new loop replaces the current one only if it is a different type with at least as
            // much time left. E.g. boost active with BoostCount 5: a freeze with FreezeCount 3 is
            // ignored, one with FreezeCount 8 takes over.
            if (_persistentFXConfig != null)
            {
                if (config.LoopType == _persistentFXConfig.LoopType)
                {
                    return;
                }

                if (GetLoopFXDuration(config.LoopType) < GetLoopFXDuration(_persistentFXConfig.LoopType))
                {
                    return;
                }
            }
            _persistentFXConfig = config;
        }

        // The old FX is stopped for one-shot configs as well, while _persistentFXConfig keeps its
        // value.
        if (_persistentFX != null)
        {
            _persistentFX.loop = false;
            _persistentFX.Stop();
            _persistentFX = null;
        }
        FX fx = null;

        // Side defaults to PLAIN; UseTeamForEC takes AISystem.TeamToSlot of the agent's Slot
        // instead.
        int effectSide = (int)Side.PLAIN;
        if (config.UseTeamForEC)
        {
            effectSide = AISystem.TeamToSlot(Agent.Registers.Slot);
        }

        // Only the FX returned for a loop is kept, so Update or the next call can stop it.
        HailFXStateTracker.PlayCustomHit(config.CustomFXPrefab.name, looping, out fx, effectSide);

        if (looping)
        {
            _persistentFX = fx;
        }
    }

    /// <summary>
    /// Converts enter and exit seconds into 33 ms frame counts and starts ScaleRoutine. E.g.
    /// ScaleEnterDuration 0.5 gives 500 / 33 = 15 frames; DurationFrames is integer-divided by 33,
    /// so 1000 gives 30.
    /// </summary>
    public void ApplyScaleConfig(HailAnimator.ScaleUnitConfig config)
    {
        if (config == null)
            return;
        int enterFrames = (int)(config.ScaleEnterDuration * 1000.0f / 33.0f);
        int exitFrames = (int)(config.ScaleExitDuration * 1000.0f / 33.0f);
        int duration = config.DurationFrames / 33;
        StartCoroutine(ScaleRoutine(config.ScaleUnitsVector, duration, enterFrames, exitFrames));
    }

    //I know this is real dumb in that we have to recalculate the frames here
    //but the AI will pause - and for animations there's no way to put a delay on it
    //and I need this particular script to run at a frame timer instead of a real time timer
    //if this goes into retails it may need to be adjusted
    IEnumerator ScaleRoutine(Vector3 scale, int duration, int enter, int exit)
    {
        // duration becomes the hold time left after enter and exit.
        duration -= enter;
        duration -= exit;

        // if we don't have enough time, split between enter and exit
        if (duration < 0)
        {
            // A deficit is split by integer division. E.g. duration 19, enter 15, exit 15: hold
            // -11, halved to -5, so enter and exit become 10 each and the hold loop, with a
            // negative target, ends at once.
            duration = duration / 2;
            enter += duration;
            exit += duration;
        }

        // Timing uses AISystem.TotalTicks, so scaling pauses whenever the AI does.
        int startFrame = AISystem.Instance.TotalTicks;
        int frame = startFrame;

        //enter
        Vector3 enterIncrement = scale - transform.localScale;
        // With enter at zero or below, the scale jumps straight to the target.
        if (enter > 0)
        {
            enterIncrement /= enter;
            while (AISystem.Instance.TotalTicks - startFrame < enter)
            {
                yield return null;
                //the ai tends to be destroyed/incremented when switching scenes and/or gamestates
                //if the instance is destroyed or the transform is destroyed the coroutine should be ended
                if (AISystem.Instance == null || transform == null) { yield break; }

                // At most one increment is applied per rendered frame however many ticks passed,
                // so the assignment after the loop snaps to the exact target.
                if (AISystem.Instance.TotalTicks > frame)
                {
                    transform.localScale += enterIncrement;
                    frame = AISystem.Instance.TotalTicks;
                }
            }
        }
        transform.localScale = scale;

        startFrame = AISystem.Instance.TotalTicks;
        frame = startFrame;
        // Hold phase: waits duration ticks with no scale change.
        while (AISystem.Instance.TotalTicks - startFrame < duration)
        {
            yield return null;
            //the ai tends to be destroyed/incremented when switching scenes and/or gamestates
            //if the instance is destroyed or the transform is destroyed the coroutine should be ended
            if (AISystem.Instance == null) { yield break; }
        }

        //exit
        startFrame = AISystem.Instance.TotalTicks;
        frame = startFrame;
        // Exit always heads to Vector3.one, not to the scale the actor had before the routine.
        Vector3 exitIncrement = (Vector3.one) - transform.localScale;
        if (exit > 0)
        {
            exitIncrement /= exit;
            while (AISystem.Instance.TotalTicks - startFrame < exit)
            {
                yield return null;
                //the ai tends to be destroyed/incremented when switching scenes and/or gamestates
                //if the instance is destroyed or the transform is destroyed the coroutine should be ended
                if (AISystem.Instance == null || transform == null) { yield break; }

                if (AISystem.Instance.TotalTicks > frame)
                {
                    transform.localScale += exitIncrement;
                    frame = AISystem.Instance.TotalTicks;
                }
            }
        }

        transform.localScale = Vector3.one;

        yield return null;
    }

    /// <summary>
    /// Starts the Spawn Lerp
    /// </summary>
    /// <param name="forceLerp">If true lerp will happen regardless of movement type</param>
    public void SpawnLerp(bool forceLerp = false)
    {
        // Places the actor on its register grid cell. Ground and air units, or any when forceLerp
        // is set, fall in through QuickLerp and on landing play spawn audio, post LAND and punch
        // the scale; other move types only play the spawn audio.
        IntVector2 targetPos = Agent.Registers.GetPosition();
        Vector3 worldPos;
        HailGame.PositionToWorld(targetPos, out worldPos);
        worldPos.y = this.transform.position.y;

        //Lerps down to position for movetype land. Otherwise immediately plays the spawn sound
        if (forceLerp || Agent.Registers.Data.MoveType == Data.MoveTypes.GROUND || Agent.Registers.Data.MoveType == Data.MoveTypes.AIR)
        {
            CardModel cm = GamedataManager.Instance.Gamedata.Cards.GetCardModelByID(Agent.Registers.Data.CardID);
            // Only the first SummonCount entry decides multiSpawn; e.g. 3 gives true, 1 gives
            // false.
            int count = cm.SummonCount[0];
            bool multiSpawn = count > 1 ? true : false;

            QuickLerp lerper = this.gameObject.AddComponent<QuickLerp>();
            lerper.Initialize(worldPos, _dropSpeed, _dropHeight, multiSpawn, () =>
            {
                AudioManager.Instance.PlaySpawnAudio(Agent.DataID);
                AIEventManager.Instance.Post(new AIEvent(Agent, AIEvent.AIEventTypes.LAND, null));

                Vector3 originalScale = this.gameObject.transform.localScale;
                float time = 0.5f;

                // Punches scale by +0.3, +0.2, +0.1 over 0.5 s; ResetScale waits the same time,
                // then forces Vector3.one.
                LTDescr tweenDesc = LeanTween.scale(this.gameObject, new Vector3(originalScale.x + 0.3f, originalScale.y + 0.2f, originalScale.z + 0.1f), time);
                if (tweenDesc == null)
                {
                    // Without a descriptor ResetScale is not started and scale is left as is.
                    return;
                }

                tweenDesc.setEase(LeanTweenType.punch);

                StartCoroutine(ResetScale(time));
            });
        }
        else
        {
            AudioManager.Instance.PlaySpawnAudio(Agent.DataID);
        }
    }


    /// <summary>
    /// Sets the character back to the original scale
    /// </summary>
    IEnumerator ResetScale(float seconds)
    {
        yield return new WaitForSeconds(seconds);

        this.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Unregisters from ActorManager, removes the agro marker, returns the health bar to
    /// FXPoolManager, clears Active and destroys the GameObject, whose OnDestroy stops coroutines.
    /// </summary>
    public void Kill()
    {
        if (ActorManager.Instance != null)
        {
            ActorManager.Instance.RemoveActor(Agent);
        }

        if (_hailAgro)
        {
            Destroy(_hailAgro);
        }

        if (_bar)
        {
            // Released to the pool rather than destroyed; clearing _bar makes later
            // UpdateHealthBar and HEALTH_UPDATED calls skip it.
            FXPoolManager.Instance.Release(_bar.gameObject);
            _bar = null;
        }

        Active = false;
        if (this != null && this.gameObject != null)
        {
            Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// Only direct children are toggled; deeper objects follow through their parents' active state.
    /// </summary>
    public void ToggleChildren(bool toggle)
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (child == null)
                continue;

            child.gameObject.SetActive(toggle);
        }
    }

    public void UpdateHealthBar(int shield, int health)
    {
        if (_bar != null && _bar.gameObject != null)
        {
            _bar.OnHpUpdate(shield, health);
        }
    }

    /// <summary>
    /// True when the registers differ from what the bar last showed; false without a bar.
    /// </summary>
    public bool ShouldUpdateHealth()
    {
        if (_bar != null)
        {
            return Agent.Registers.Shield != _bar.CurrentShield || Agent.Registers.Health != _bar.CurrentHP;
        }
        return false;
    }

    public int GetHealthPercentageInteger()
    {
        // Multiplies before dividing so whole percents survive; e.g. Health 45 of 120 gives 4500 /
        // 120, returned as 37.
        return (int)((SafeInt)(Agent.Registers.Health * 100) / Agent.Registers.Data.Health);
    }

    /// <summary>
    /// Maps a loop type to the register counter that measures how long it lasts.
    /// </summary>
    private int GetLoopFXDuration(HailAnimator.CustomFXConfig.LoopTypes loopType)
    {
        switch(loopType)
        {
            case HailAnimator.CustomFXConfig.LoopTypes.BOOST_DURATION:
                {
                    return Agent.Registers.BoostCount;
                }
            case HailAnimator.CustomFXConfig.LoopTypes.FREEZE_DURATION:
                {
                    return Agent.Registers.FreezeCount;
                }
            case HailAnimator.CustomFXConfig.LoopTypes.IMMUNE_DURATION:
                {
                    return Agent.Registers.ImmuneCount;
                }
            case HailAnimator.CustomFXConfig.LoopTypes.KNOCKBACK_DURATION:
                {
                    return Agent.Registers.KnockbackCount;
                }
            case HailAnimator.CustomFXConfig.LoopTypes.SLOW_DURATION:
                {
                    return Agent.Registers.SlowCount;
                }
            case HailAnimator.CustomFXConfig.LoopTypes.STONE_DURATION:
                {
                    return Agent.Registers.StoneCount;
                }
            case HailAnimator.CustomFXConfig.LoopTypes.STUN_DURATION:
                {
                    return Agent.Registers.StunCount;
                }
            case HailAnimator.CustomFXConfig.LoopTypes.TAILWIND_DURATION:
                {
                    return Agent.Registers.TailwindCount;
                }
            // NONE and unlisted types return 0, which Update and ApplyPersistent treat as expired.
            default:
                {
                    return 0;
                }
        }
    }

    #region Event Callbacks

    /// <summary>
    /// Maps events for the registered agent onto animator parameters, audio, UI and the _attacking
    /// and Moving flags.
    /// </summary>
    public void OnAIEvent(AIEvent e)
    {
        // Ignores null events and those for any other agent.
        if (e == null || e.Agent != Agent)
            return;

        switch (e.EventType)
        {
            case AIEvent.AIEventTypes.ACT:
                {
                    // Another hack :'(
                    if (AnimControl != null && !ActorManager.Instance.IsFastUpdating && AnimControl.HasIntroAnimation && AnimControl.IntroState == AIAgent.ProgramStates.ACT)
                    {
                        // Runs only when the intro state is ACT and ActorManager is not fast
                        // updating.
                        AnimControl.PlayActIntroAnimation();
                    }
                }
                break;
            case AIEvent.AIEventTypes.MANA_GENERATION:
                {
                    // The callout sits _WorldUnitUIYOffset world units above the actor, converted
                    // to UI space, then _ManaUsedYOffset higher; e.Arg supplies the text.
                    Vector2 result = WindowsManager.SuperCamToUIRect(GetUnitUIPosition(transform.position));
                    result.y += _ManaUsedYOffset;

                    //Show the mana used as callout
                    GlobalCalloutsController.ShowCallout(e.Arg.ToString(), result, "Hail/1.0_Battle/Callouts/ManaUsed");
                    break;
                }
            case AIEvent.AIEventTypes.SELF_PROJECTILE:
                {
                    if (_bar)
                    {
                        // Sets both bar values to zero.
                        _bar.OnHpUpdate(0f, 0f);
                    }
                    break;
                }
            case AIEvent.AIEventTypes.IDLE:
                {
                    if (AnimControl != null && AnimControl.Anim != null)
                    {
                        // This is a hack, I know :'(
                        AnimControl.Anim.SetBool("loop", false);

                        // The stop trigger fires only when an attack was in progress, so repeated
                        // IDLE events do not queue stops.
                        if (_attacking)
                        {
                            _attacking = false;
                            AnimControl.Anim.SetTrigger("stop");
                        }
                    }
                    break;
                }
            case AIEvent.AIEventTypes.THROW:
                {
                    if (AnimControl != null && AnimControl.Anim != null)
                    {
                        AnimControl.Anim.SetBool("attack_idle", true);
                    }
                    break;
                }
            case AIEvent.AIEventTypes.CATCH:
                {
                    if (AnimControl != null && AnimControl.Anim != null)
                    {
                        AnimControl.Anim.SetBool("attack_idle", false);
                    }
                    break;
                }
            case AIEvent.AIEventTypes.ATTACK_END:
            case AIEvent.AIEventTypes.ATTACK_COMPLETE:
                {
                    // Clears only _attacking; Moving stays false from ATTACK until MOVE,
                    // CHARGE_START or STEALTH_START sets it, so the body keeps its facing
                    // meanwhile.
                    _attacking = false;
                    break;
                }
            case AIEvent.AIEventTypes.ATTACK:
            case AIEvent.AIEventTypes.CHARGE_HIT:		//freeze the char while FX hits
                {
                    // Clearing Moving switches UpdateActor from heading-smoothing to target-facing
                    // until the attack ends.
                    _attacking = true;
                    Moving = false;
                    break;
                }
            case AIEvent.AIEventTypes.DEATH:
                {
                    if (e.Agent.Registers.Data.MoveType != Data.MoveTypes.OBSTACLE)
                        AudioManager.Instance.PlayDeathAudio(e.Agent.DataID);
                    break;
                }
            case AIEvent.AIEventTypes.JUMP_START:
                {
                    if (AnimControl != null && AnimControl.Anim != null)
                    {
                        AnimControl.Anim.SetBool("jump", true);
                    }
                    break;
                }
            case AIEvent.AIEventTypes.JUMP_END:
                {
                    if (AnimControl != null && AnimControl.Anim != null)
                    {
                        AnimControl.Anim.SetBool("jump", false);
                    }
                    break;
                }
            case AIEvent.AIEventTypes.STEALTH_START:
                {
                    Moving = true;
                    if (AnimControl != null && AnimControl.Anim != null)
                    {
                        AnimControl.Anim.SetBool("charge", true);
                        AnimControl.Anim.SetBool("stealth", true);
                    }
                    break;
                }

            case AIEvent.AIEventTypes.STEALTH_END:
                {
                    if (AnimControl != null && AnimControl.Anim != null)
                    {
                        AnimControl.Anim.SetBool("charge", false);
                        AnimControl.Anim.SetBool("stealth", false);
                    }
                    break;
                }

            case AIEvent.AIEventTypes.CHARGE_START:
                {
                    Moving = true;
                    if (AnimControl != null && AnimControl.Anim != null)
                    {
                        AnimControl.Anim.SetBool("charge", true);
                    }
                    break;
                }
            case AIEvent.AIEventTypes.CHARGE_END:
                {
                    if (AnimControl != null && AnimControl.Anim != null)
                    {
                        AnimControl.Anim.SetBool("charge", false);
                    }
                    break;
                }
            case AIEvent.AIEventTypes.HEALTH_UPDATED:
                {
                    if (_bar)
                    {
                        _bar.OnHpUpdate(Agent.Registers.Shield, Agent.Registers.Health);
                    }

                    break;
                }

            case AIEvent.AIEventTypes.MOVE:
                {
                    Moving = true;
                    _attacking = false;
                    // Keeps the destination cell; the _movePosition set here is replaced on the
                    // next UpdateActor from PosX and PosY.
                    IntVector2 moveToPosition = Agent.Registers.GetMoveToPosition();
                    _lastX = moveToPosition.X;
                    _lastY = moveToPosition.Y;

                    HailGame.PositionToWorld(_lastX, _lastY, out _movePosition);

                    if (_animator != null)
                    {
                        // Mecanim actors get normal playback speed back; keyframe actors switch to
                        // RUN.
                        _animator.speed = 1.0f;
                    }
                    else if (_kf != null)
                    {
                        _kf.PlayState(HailKeyframeAnimator.KeyframeState.RUN);
                    }

                    break;
                }

            case AIEvent.AIEventTypes.SPAWN:
                {
                    deployed = true;

                    if (_kf != null)
                    {
                        _kf.PlayState(HailKeyframeAnimator.KeyframeState.RUN);
                    }

                    break;
                }

            case AIEvent.AIEventTypes.DEPLOY:
                {
                    // Turrets use AnimControl.Anim without a null check, so a turret needs a
                    // HailAnimator with its Anim assigned.
                    if (Agent.Registers.Data.MoveType == Data.MoveTypes.TURRET)
                    {
                        AnimControl.Anim.SetBool("awake_idle", true);
                    }
                    else if (_kf != null)
                    {
                        if (_kf.HasState(HailKeyframeAnimator.KeyframeState.INTRO))
                        {
                            _kf.PlayState(HailKeyframeAnimator.KeyframeState.INTRO);
                        }
                    }
                    break;
                }

            case AIEvent.AIEventTypes.CANCEL_ATTACK:
                {
                    if (AnimControl != null && AnimControl.Anim != null)
                    {
                        AnimControl.StopAllMoves();
                    }

                    break;
                }

            case AIEvent.AIEventTypes.AWAKE:
                {
                    if (AnimControl != null && AnimControl.Anim != null)
                    {
                        AnimControl.Anim.SetTrigger("awake");
                        AnimControl.Anim.SetBool("awake_idle", true);
                        // Clears any pending stun trigger so it does not fire after waking.
                        AnimControl.Anim.ResetTrigger("stun");
                    }
                    break;
                }
        }
    }

    #endregion

    /// <summary>
    /// Lifts a world position by _WorldUnitUIYOffset for UI anchoring.
    /// </summary>
    private Vector3 GetUnitUIPosition(Vector3 position)
    {
        return new Vector3(position.x, position.y + _WorldUnitUIYOffset, position.z);
    }
}
