/*
 * Type-keyed publish/subscribe bus for GameEvent subclasses, found in the scene and cached on
 * first access. Each typed listener is wrapped in an untyped delegate that casts back to T. The
 * wrapper is chained per event type and also stored against the original delegate, so
 * RemoveListener can find and unchain that same wrapper. Raise looks up only the event's exact
 * runtime type, so listeners added for a base type do not receive subclass events.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GameEvent
{
}

public class Events : MonoBehaviour
{
    public delegate void EventDelegate<T>(T e) where T : GameEvent;
    private delegate void EventDelegate(GameEvent e);

    private Dictionary<Type, EventDelegate> delegates = new Dictionary<Type, EventDelegate>();
    /// <summary>
    /// Maps each caller's typed delegate to its wrapper; without it RemoveListener could not
    /// rebuild an equal delegate to subtract.
    /// </summary>
    private Dictionary<Delegate, EventDelegate> delegateLookup = new Dictionary<Delegate, EventDelegate>();

    // Singleton
    private static Events instanceInternal = null;

    public static Events instance
    {
        get
        {
            if (instanceInternal == null)
            {
                instanceInternal = FindObjectOfType<Events>();
            }

            return instanceInternal;
        }
    }

    public void AddListener<T>(EventDelegate<T> del) where T : GameEvent
    {
        // A delegate that is already registered is ignored, so it is never invoked twice for one
        // Raise.
        if (delegateLookup.ContainsKey(del))
        {
            return;
        }

        EventDelegate internalDelegate = (e) => del((T)e);
        delegateLookup[del] = internalDelegate;

        EventDelegate tempDel;
        if (delegates.TryGetValue(typeof(T), out tempDel))
        {
            delegates[typeof(T)] = tempDel += internalDelegate;
        }
        else
        {
            delegates[typeof(T)] = internalDelegate;
        }
    }

    public void RemoveListener<T>(EventDelegate<T> del) where T : GameEvent
    {
        EventDelegate internalDelegate;
        if (delegateLookup.TryGetValue(del, out internalDelegate))
        {
            EventDelegate tempDel;
            if (delegates.TryGetValue(typeof(T), out tempDel))
            {
                // Subtracting the last wrapper yields null, and the type's entry is then removed
                // rather than stored as null.
                tempDel -= internalDelegate;
                if (tempDel == null)
                {
                    delegates.Remove(typeof(T));
                }
                else
                {
                    delegates[typeof(T)] = tempDel;
                }
            }

            delegateLookup.Remove(del);
        }
    }

    public void Raise(GameEvent e)
    {
        EventDelegate del;
        // The match uses e.GetType(), and a type with no listeners is silently ignored.
        if (delegates.TryGetValue(e.GetType(), out del))
        {
            del.Invoke(e);
        }
    }
}
