/*
 * Type-keyed publish/subscribe hub held on a singleton MonoBehaviour. Each typed listener is
 * wrapped in an untyped delegate that casts back to T, and the wrappers are combined per exact
 * event type. Post looks up the event's runtime type, so a listener registered for a base event
 * type does not receive events of its subclasses. delegateLookup maps each typed listener to its
 * wrapper for duplicate checks and removal. oneTimeLookup marks the wrappers to drop after their
 * first dispatch.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Hail
{

    public class EventManager : MonoBehaviour
    {

        private static EventManager _instance;
        /// <summary>
        /// One combined wrapper delegate per event type; an entry is removed once its last wrapper
        /// is gone, so a lookup miss means no listeners.
        /// </summary>
        private Dictionary<Type, EventDelegate> delegates = new Dictionary<Type, EventDelegate>();
        /// <summary>
        /// Typed listener to its wrapper. Delegate equality compares target and method, so
        /// registering the same method again is seen as a duplicate.
        /// </summary>
        private Dictionary<Delegate, EventDelegate> delegateLookup = new Dictionary<Delegate, EventDelegate>();
        /// <summary>
        /// Wrapper to its typed listener, so Post can also clear delegateLookup when it drops a
        /// one-time wrapper.
        /// </summary>
        private Dictionary<Delegate, Delegate> oneTimeLookup = new Dictionary<Delegate, Delegate>();

        public delegate void EventDelegate<T>(T e) where T : EventBase;
        public delegate void EventDelegate(EventBase e);

        public static EventManager Instance {
            get {
                // Created on first access if no instance has awakened yet, by adding the component
                // to a new GameObject.
                if (_instance == null) {
                    GameObject go = new GameObject("pf_core_event_manager");
                    _instance = go.AddComponent<EventManager>();
                }

                return _instance;
            }
        }

        public void Awake()
        {
            // Keeps the first instance; a later EventManager does not replace it.
            if (_instance == null) {
                _instance = this;
            }
        }

        public void RegisterListener<T>(EventDelegate<T> d) where T : EventBase
        {
            AddDelegate(d);
        }

        public void RegisterOneTimeListener<T>(EventDelegate<T> d) where T : EventBase
        {
            // AddDelegate returns null for an already registered listener, so nothing is marked
            // one-time and an existing permanent registration stays permanent.
            EventDelegate dd = AddDelegate(d);
            if (dd == null) {
                return;
            }

            oneTimeLookup[dd] = d;
        }

        public void UnRegisterListener<T>(EventDelegate<T> d) where T : EventBase
        {
            // A listener that was never registered is ignored.
            if (delegateLookup.TryGetValue(d, out EventDelegate internalDelegate)) {

                if (delegates.TryGetValue(typeof(T), out EventDelegate tempDelegate)) {

                    tempDelegate -= internalDelegate;
                    // Removing the last wrapper leaves null, so the type entry is deleted rather
                    // than stored as null.
                    if (tempDelegate == null) {
                        delegates.Remove(typeof(T));
                    } else {
                        delegates[typeof(T)] = tempDelegate;
                    }
                }

                delegateLookup.Remove(d);
            }
        }

        public void ClearAll()
        {
            delegates.Clear();
            delegateLookup.Clear();
            oneTimeLookup.Clear();
        }

        public bool IsRegistered<T>(EventDelegate<T> d) where T : EventBase
        {
            return delegateLookup.ContainsKey(d);
        }

        public void Post(EventBase e)
        {
            if (delegates.TryGetValue(e.GetType(), out EventDelegate del)) {

                // The invocation list is fixed when the call starts, so listeners that register or
                // unregister during dispatch do not change who is called this time.
                del(e);

                // remove listeners registered as one time events
                if (!delegates.TryGetValue(e.GetType(), out del)) {
                    return;
                }

                Delegate[] listeners = del.GetInvocationList();
                Delegate listener;

                for (int i = 0; i < listeners.Length; i++) {
                    listener = listeners[i];

                    // Only wrappers recorded as one-time are removed; permanent listeners in the
                    // same list stay.
                    if (oneTimeLookup.ContainsKey(listener)) {

                        delegates[e.GetType()] -= (EventDelegate)listener;
                        if (delegates[e.GetType()] == null) {
                            delegates.Remove(e.GetType());
                        }

                        delegateLookup.Remove(oneTimeLookup[listener]);
                        oneTimeLookup.Remove(listener);
                    }
                }
            }
        }

        private EventDelegate AddDelegate<T>(EventDelegate<T> d) where T : EventBase
        {
            if (delegateLookup.ContainsKey(d)) {
                return null;
            }

            // The cast cannot fail on normal use, because Post only invokes wrappers stored under
            // the event's own runtime type, which is T.
            EventDelegate del = new EventDelegate((e) => {
                d((T)e);
            });

            delegateLookup[d] = del;
            if (delegates.TryGetValue(typeof(T), out EventDelegate temp)) {
                temp += del;
                delegates[typeof(T)] = temp;
            } else {
                delegates[typeof(T)] = del;
            }

            return del;
        }

    }

}
