/*
 * Runs a UI effect loaded by string key under a parent object and keeps chosen UI objects drawn
 * above it while it plays. PlayEC loads and starts the effect, requests raising of the occluders
 * and starts WaitForEC, which polls until the effect ends and then runs OnECFinished to clear
 * state, lower the occluders and invoke registered callbacks. ToggleOccludingObjects only records
 * a request; LateUpdate applies it by adding or removing Canvas and GraphicRaycaster components.
 * With PlayOnEnable, the effect follows enable and disable and is stopped while its window is not
 * topmost or a window fade runs, then replayed afterwards. Button events play particles and are
 * broadcast to FXUIListeners sharing EventID.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using BELNEZA.Keystone.UI;
using Hail.UI;
using BELNEZA.Keystone;
using UnityEngine.UI;

namespace UI
{

	[System.ObsoleteAttribute("FXUIController is legacy. Use UIFXController instead.")]
	[System.Serializable]
    public class FXUIController : AnimationEventFXTrigger
    {

        /// <summary>
        /// Key that FXUIManager.BroadcastToListeners compares against each listener's ID to choose
        /// who reacts to this controller's button events.
        /// </summary>
        public string EventID;

        /// <summary>
        /// Objects given an overriding Canvas with rising sortingOrder while the effect plays, so
        /// they draw above it.
        /// </summary>
        public List<GameObject> OccludingObjects;

        [HideInInspector]
        public string ECString;

        public GameObject ECParent;

        // play on enable drives EC, stop fx signalled by window fade or destroy
        public bool PlayOnEnable;

        /// <summary>
        /// Base sortingOrder for occluders; the first one gets FXSortOrder + 1, e.g. 5, 6 and 7 for
        /// three occluders with the default 4.
        /// </summary>
        public int FXSortOrder = 4;

        protected bool _playing;
        int _currentOrder;
        FX _uiFX;
        Canvas _canvas;
        WindowController _window;
        /// <summary>
        /// Set while Update holds a play-on-enable effect stopped, so the effect is replayed once
        /// its window is topmost again and no fade runs.
        /// </summary>
        bool _stopped = false;

        /// <summary>
        /// Pending occluder change recorded by ToggleOccludingObjects and applied in the next
        /// LateUpdate; refreshState says whether to raise or tear down.
        /// </summary>
        bool refreshOccluder = false;
        bool refreshState = false;

        private List<System.Action> _completeActions = new List<System.Action>();

        protected virtual void Awake()
        {
            // test if fx is play-on-enable and set up window listener
            if (PlayOnEnable)
            {
                // Only looked up for play-on-enable effects; when there is no parent window, only
                // the global fade check stops the effect.
                _window = GetComponentInParent<WindowController>();
            }
        }

        protected virtual void Update()
        {
            if (Application.isPlaying)
            {
                // check window state for enabled fx's (fading windows will cancel fx)
                if (PlayOnEnable)
                {
                    // Reads as (_window != null && !_window.TopMostWindow) || IsFading(). StopEC
                    // runs every frame while this holds, but after the first call it finds no
                    // loaded effect and does nothing.
                    if (_window != null && !_window.TopMostWindow || WindowsManager.Instance.IsFading())
                    {
                        StopEC();
                        _stopped = true;
                    }
                    else if (_stopped)
                    {
                        _stopped = false;
                        if (PlayOnEnable)
                        {
                            PlayEC();
                        }
                    }
                }
                else if (WindowsManager.Instance != null && WindowsManager.Instance.IsFading())
                {
                    // Effects not tied to enable are only stopped by a window fade and are never
                    // resumed afterwards.
                    StopEC();
                }
            }
        }

        protected virtual void OnEnable()
        {
            // play up on wake
            if (Application.isPlaying && PlayOnEnable)
            {
                PlayEC();
            }
        }


        protected virtual void OnDisable()
        {
            // stop on sleep
            if (Application.isPlaying && PlayOnEnable)
            {
                StopEC();
            }
        }

        /// <summary>
        /// Particles played by index also request raised occluders; in this class they are lowered
        /// again only in OnECFinished.
        /// </summary>
        public override void PlayParticle(int index)
        {
            base.PlayParticle(index);
            ToggleOccludingObjects(true);
        }

        public void PlayEC()
        {
            if (string.IsNullOrEmpty(ECString))
            {
                Debug.LogError("EC string not set!");
                return;
            }
            if (ECParent == null)
            {
                Debug.LogError("EC parent not set!");
                return;
            }
            
            // Restarting finishes the previous run first, so its registered callbacks fire before
            // the new effect loads.
            if (_playing)
            {
                StopEC();
            }

            // A null result leaves _playing false and the occluders untouched, so a failed load
            // has no further effect.
            _uiFX = FXManager.Instance.LoadFX(ECString, ECParent, BELNEZA.AssetManager.AssetStorage.TEMPORARY, true, null);
            if (_uiFX != null)
            {
                _uiFX.Play();

                // inverse camera scaling
                if (WindowsManager.Instance.GetScreenRatio() == ScreenRatio.RATIO_4_3)
                {
                    _uiFX.SetScale(1.3333333f);
                }

                _playing = true;
                ToggleOccludingObjects(true);

                StartCoroutine(WaitForEC());
            }
        }

        /// <summary>
        /// False both when nothing was loaded and after OnECFinished has cleared the reference.
        /// </summary>
        public bool IsECPlaying()
        {
            if (_uiFX != null)
            {
                return !_uiFX.HasFinished();
            }
            return false;
        }

        /// <summary>
        /// Calls OnECFinished directly, so callbacks fire on a manual stop as well as on natural
        /// completion; with nothing loaded, nothing happens.
        /// </summary>
        public void StopEC()
        {
            if (_uiFX != null)
            {
                _uiFX.loop = false;
                _uiFX.Stop();
                OnECFinished();
                StopCoroutine(WaitForEC());
            }
        }

        /// <summary>
        /// Any type other than BUTTON_DOWN or BUTTON_UP only logs an error and plays nothing.
        /// </summary>
        public void OnFXEvent(FXEventType type)
        {
            switch (type)
            {
                case FXEventType.BUTTON_DOWN:
                    PlayParticle((int)FXTriggerType.BUTTON_DOWN);
                    // Listeners whose registered ID equals EventID receive the same event type in
                    // their own OnFXEvent.
                    FXUIManager.Instance.BroadcastToListeners(EventID, FXEventType.BUTTON_DOWN);
                    break;

                case FXEventType.BUTTON_UP:
                    PlayParticle((int)FXTriggerType.BUTTON_UP);
                    FXUIManager.Instance.BroadcastToListeners(EventID, FXEventType.BUTTON_UP);
                    break;

                default:
                    Debug.LogError("Unknown UI FX event type: " + type);
                    break;
            }
        }

        /// <summary>
        /// Keeps scanning after a hit; the result is true if any entry of Particles is playing.
        /// </summary>
        public bool IsPlayingFX()
        {
            bool playing = false;
            // look for any standard FX playing
            for (int i = 0; i < Particles.Length; ++i)
            {
                if (Particles[i].isPlaying)
                {
                    playing = true;
                }
            }
            return playing;
        }

        /// <summary>
        /// A null list drops the request. Otherwise the last call before LateUpdate wins, e.g. true
        /// then false in one frame means the occluders are torn down.
        /// </summary>
        public void ToggleOccludingObjects(bool on)
        {
            if (OccludingObjects == null)
            {
                return;
            }

            refreshOccluder = true;
            refreshState = on;

        }

        /// <summary>
        /// Runs after every Update, so requests made by PlayEC, OnECFinished or Update in the same
        /// frame are applied once, in their final state.
        /// </summary>
        public void LateUpdate()
        {
            if (!refreshOccluder)
            {
                return;
            }

            refreshOccluder = false;

            // The order restarts on every pass, so raising again reassigns the same orders instead
            // of stacking higher.
            _currentOrder = FXSortOrder;
            for (int i = 0; i < OccludingObjects.Count; ++i)
            {
                GameObject go = OccludingObjects[i];
                if (go == null)
                {
                    continue;
                }

                // After the loop, _canvas holds the last non-null occluder's canvas when raising,
                // which WaitForEC keeps on overrideSorting; tearing down leaves it null.
                _canvas = go.GetComponent<Canvas>();
                GraphicRaycaster gr = go.GetComponent<GraphicRaycaster>();

                if (refreshState)
                {
                    // setup / increment
                    if (_canvas == null)
                    {
                        _canvas = go.AddComponent<Canvas>();
                    }
                    _canvas.overrideSorting = true;
                    _currentOrder++;
                    _canvas.sortingOrder = _currentOrder;

                    if (gr == null)
                    {
                        gr = go.AddComponent<GraphicRaycaster>();
                    }
                }
                else
                {
                    // tear down
                    if (gr != null)
                    {
                        // Destroy is deferred and not allowed outside play mode, so the editor
                        // path uses DestroyImmediate.
                        if (Application.isPlaying)
                        {
                            Destroy(gr);
                        }
                        else
                        {
                            DestroyImmediate(gr);
                        }
                    }

                    // The raycaster is removed before the canvas because GraphicRaycaster requires
                    // a Canvas on the same object.
                    if (_canvas != null)
                    {
                        if (Application.isPlaying)
                        {
                            Destroy(_canvas);
                        }
                        else
                        {
                            DestroyImmediate(_canvas);
                        }
                        _canvas = null;
                    }
                }
            }
        }

        /// <summary>
        /// Null and duplicate delegates are ignored. A registered callback stays and fires on every
        /// later finish, since this class offers no way to remove it.
        /// </summary>
        public void RegisterCallback( Action callback )
        {
            if (callback == null || _completeActions.Contains( callback ))
                return;

            _completeActions.Add( callback );
        }

        /// <summary>
        /// Started by PlayEC. It ends when the effect reports completion or when _uiFX is cleared
        /// elsewhere, e.g. by StopEC.
        /// </summary>
        IEnumerator WaitForEC()
        {
            // wait for FX to finish
            while (_uiFX != null)
            {
                if (_uiFX.HasFinished() && _uiFX.currentState != FXBase.FXState.PLAYING )
                {
                    OnECFinished();
                    yield break;
                }

                // keep the cached canvas sorting above the window
                if (_canvas != null && !_canvas.overrideSorting)
                {
                    _canvas.overrideSorting = true;
                }

                yield return null;
            }

            // check for forced fx removal while playing
            if (_playing)
            {
                OnECFinished();
            }
        }

        /// <summary>
        /// Resets to idle and requests occluder teardown before the callbacks run, so a callback
        /// that calls PlayEC starts from a clean state.
        /// </summary>
        void OnECFinished()
        {
            _uiFX = null;
            _playing = false;
            ToggleOccludingObjects(false);

            for (int i = 0; i < _completeActions.Count; ++i)
            {
                if( _completeActions[i] != null )
                {
                    _completeActions[i].Invoke();
                }
            }
        }

        protected virtual void OnDestroy()
        {
            // Stopping on destroy also invokes the registered callbacks if an effect was loaded.
            StopEC();
        }
    }
}
