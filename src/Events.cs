using System;
using System.Collections.Generic;

// Process-wide event bus: handlers are keyed by the exact event type they listen for.
public class Events
{
    private static Events _instance;
    public static Events instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new Events();
            }

            return _instance;
        }
    }

    private class Listener
    {
        public Delegate handler;
        public Action<GameEvent> invoke;
    }

    private readonly Dictionary<Type, List<Listener>> listeners = new Dictionary<Type, List<Listener>>();

    public void AddListener<T>(Action<T> handler) where T : GameEvent
    {
        if (handler == null)
        {
            return;
        }

        List<Listener> list;
        if (!listeners.TryGetValue(typeof(T), out list))
        {
            list = new List<Listener>();
            listeners[typeof(T)] = list;
        }

        list.Add(new Listener { handler = handler, invoke = e => handler((T)e) });
    }

    public void RemoveListener<T>(Action<T> handler) where T : GameEvent
    {
        List<Listener> list;
        if (handler == null || !listeners.TryGetValue(typeof(T), out list))
        {
            return;
        }

        // Delegates compare equal when they wrap the same method on the same target.
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].handler.Equals(handler))
            {
                list.RemoveAt(i);
                return;
            }
        }
    }

    public void Raise(GameEvent e)
    {
        List<Listener> list;
        if (e == null || !listeners.TryGetValue(e.GetType(), out list))
        {
            return;
        }

        // A copy, so handlers may add or remove listeners while this runs.
        Listener[] copy = list.ToArray();
        for (int i = 0; i < copy.Length; i++)
        {
            copy[i].invoke(e);
        }
    }
}
