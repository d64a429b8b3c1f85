using System;
using System.Collections.Generic;
using System.Linq;

namespace launcher.Messages
{
    /// <summary>
    /// Delivers each message to the handlers registered for its type, so view models reach the
    /// views without holding a reference to them.
    /// </summary>
    public class Messenger
    {
        public static Messenger Default { get; } = new Messenger();

        private readonly Dictionary<Type, List<Delegate>> handlers = new Dictionary<Type, List<Delegate>>();

        public void Register<T>(Action<T> handler)
        {
            if (!handlers.TryGetValue(typeof(T), out var list))
                handlers[typeof(T)] = list = new List<Delegate>();
            list.Add(handler);
        }

        public void Send<T>(T message)
        {
            if (!handlers.TryGetValue(typeof(T), out var list))
                return;
            // A copy, so a handler may register another while this one runs.
            foreach (var handler in list.Cast<Action<T>>().ToList())
                handler(message);
        }
    }
}
