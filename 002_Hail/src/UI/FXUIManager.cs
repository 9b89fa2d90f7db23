/*
 * Lazily created plain singleton holding two registries: FXUIListeners, keyed by the ID they had
 * when registered, and destination controllers for flying effects. BroadcastToListeners forwards a
 * button event to every listener with a matching ID, and PlayFlyingFX starts the fly animation
 * from one origin on each registered destination of a given type. Destinations stop their effect
 * when unregistered, and IsFlyingFXPlaying reports whether any of them is still animating.
 */
using UnityEngine;
using System.Collections.Generic;
using BELNEZA.Keystone;

namespace UI
{
    public class FXUIManager
    {
        // admin
        static FXUIManager _instance;

        public static FXUIManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    // Not a Unity object, so the static reference keeps both lists across scene
                    // loads; entries leave only through the Unregister calls.
                    _instance = new FXUIManager();
                }

                return _instance;
            }

        }

        // listeners for specific FX events
        List<ListenerConfig> _listenerConfigs = new List<ListenerConfig>();

            // cache for active FX
        List<FXUIDestinationController> _destControllers = new List<FXUIDestinationController>();


        public void RegisterListener(FXUIListener listener)
        {
            for (int i = 0; i < _listenerConfigs.Count; ++i)
            {
                ListenerConfig config = _listenerConfigs[i];
                // Matches by reference; a listener that is already present is not added again.
                if (config.FxListener == listener)
                {
                    // shouldn't happen but just in case
                    return;
                }
            }

            // Create and store
            ListenerConfig newConfig = new ListenerConfig(listener);
            // The ID is copied into the config now, so changing FXUIListener.ID afterwards does
            // not change which broadcasts reach it.
            _listenerConfigs.Add(newConfig);
        }

        public void UnregisterListener(FXUIListener listener)
        {
            // reverse for removal
            for (int i = _listenerConfigs.Count - 1; i >= 0; --i)
            {
                ListenerConfig config = _listenerConfigs[i];
                if (config.FxListener == listener)
                {
                     // Removes every matching entry, not only the first.
                     _listenerConfigs.RemoveAt(i);
                }
            }
        }

        public void BroadcastToListeners(string id, FXEventType type)
        {
            for (int i = 0; i < _listenerConfigs.Count; ++i)
            {
                ListenerConfig config = _listenerConfigs[i];
                // Ordinal string equality, so a null id matches only configs whose ID is null.
                if (config.ID == id)
                {
                    config.FxListener.OnFXEvent(type);
                }
            }
        }

        public void RegisterFlyingFX(FXUIDestinationController destController)
        {
            if (!_destControllers.Contains(destController))
            {
                _destControllers.Add(destController);
            }
        }

        /// <summary>
        /// Stops the destination's effect before dropping it, which also fires its completion
        /// callbacks. Only the first match is removed, which is enough because RegisterFlyingFX
        /// refuses duplicates.
        /// </summary>
        public void UnregisterFlyingFX(FXUIDestinationController destController)
        {
            for (int i = 0; i < _destControllers.Count; ++i)
            {
                if (_destControllers[i] == destController)
                {
                    _destControllers[i].StopEC();
                    _destControllers.RemoveAt(i);
                    return;
                }
            }
        }

        public void PlayFlyingFX(FXFlyingType type, FXUIOriginController origin)
        {
            // start flying effect from origin on every destination of this type.
            // this also acts like a pick up fly fx
            for (int i = 0; i < _destControllers.Count; ++i)
            {
                // Destinations of other types are left alone; with no match, nothing plays.
                if (_destControllers[i].FXType == type)
                {
                    _destControllers[i].PlayFlyFX(origin);
                }
            }
        }

        /// <summary>
        /// Reads IsPlaying, which is true from PlayFlyFX until the animation's completion callback,
        /// not the effect's own state.
        /// </summary>
        public bool IsFlyingFXPlaying()
        {
            for (int i = 0; i < _destControllers.Count; ++i)
            {
                if (_destControllers[i].IsPlaying)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Pairs a listener with the ID it had at registration.
        /// </summary>
        public class ListenerConfig
        {
            public string ID;
            public FXUIListener FxListener;

            public ListenerConfig(FXUIListener listener)
            {
                ID = listener.ID;
                FxListener = listener;
            }
        }
    }
}
