using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Pairs a callback with the component that owns it; that component going away is what marks the
/// listener as stale.
/// </summary>
public class EventManagerAction {
    public Component target;
    public Action<Hashtable> action;

    public EventManagerAction (Component target, Action<Hashtable> action) {
        this.target = target;
        this.action = action;
    }
}

public class EventManager : MonoBehaviour {
    public static EventManager shared;
    Dictionary<Notifications, List<EventManagerAction>> eventDictionary;

    void Awake () {
        // If no instance of EventManager exists:
        if (shared == null) {
            shared = this;

            eventDictionary = new Dictionary<Notifications, List<EventManagerAction>> ();
        } else {
            // If instance already exists and its not this:
            if (shared != this) {

                // Then destroy it
                Destroy (gameObject);
                return;
            }
        }
    }

    /// <summary>
    /// eventDictionary is created in Awake, so calls made before it runs throw.
    /// </summary>
    public void StartListening (Component target, Notifications eventType, Action<Hashtable> listener, bool lastListener = false) {

        if (!eventDictionary.ContainsKey (eventType)) {
            // No events of this type exist, add a new list
            eventDictionary.Add (eventType, new List<EventManagerAction> ());
        }

        // The same target and delegate pair is registered once; repeats are ignored.
        if (eventDictionary[eventType].Where (e => e.target == target && e.action == listener).Count () == 0) {
            // Add listener
            eventDictionary[eventType].Insert (lastListener ? 0 : eventDictionary[eventType].Count, new EventManagerAction (target, listener));
        }
    }

    public void StopListening (Component target, Notifications eventType, Action<Hashtable> listener) {

        if (!eventDictionary.ContainsKey (eventType)) {
            // No events of this type exist
            return;
        }

        // Iterate backwards, so we can remove properly
        for (int i = eventDictionary[eventType].Count - 1; i >= 0; --i) {
            EventManagerAction eventAction = eventDictionary[eventType][i];
            if (eventAction.target == target && eventAction.action == listener) {
                // Remove action
                eventDictionary[eventType].RemoveAt (i);
            }
        }

        // An emptied list removes its key, so TriggerEvent returns early for that type.
        if (eventDictionary[eventType].Count == 0) {
            // Remove dictionary key
            eventDictionary.Remove (eventType);
        }
    }

    public void TriggerEvent (Notifications eventType) {
        // Listeners receive null data and must not read keys from it.
        TriggerEvent (eventType, null);
    }

    public void TriggerEvent (Notifications eventType, Hashtable data) {
        if (!eventDictionary.ContainsKey (eventType)) {
            // No events of this type exist
            return;
        }

        // Iterate backwards, so we can remove non-existent listeners
        // (in case invalid ones get added during during the loop, we don't want to trigger them)
        for (int i = eventDictionary[eventType].Count - 1; i >= 0; --i) {
            EventManagerAction listener = eventDictionary[eventType][i];

            // A destroyed Component compares equal to null through Unity's overload, so listeners
            // whose owner is gone are dropped here on the next trigger.
            if (listener == null || listener.target == null) {
                // Listener isn't valid
                // Remove listener
                eventDictionary[eventType].RemoveAt (i);
            } else {
                // Trigger event
                listener.action (data);
            }
        }
    }
}
