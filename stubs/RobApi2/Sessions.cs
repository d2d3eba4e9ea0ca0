/*
 * Stand-in for the RobApi2 session of a connection: the logged-on user and the change
 * subscriptions that the client added, which receive the controller's change events.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ABB.Robotics.RobApi2.Paint.Sessions
{
    public class Session
    {
        private readonly List<(string Kind, string Name, Delegate Handler, Action<string> Callback)> _subscriptions =
            new List<(string, string, Delegate, Action<string>)>();

        internal Session(string user)
        {
            User = user;
        }

        public string User { get; }

        internal void Subscribe(string kind, string name, Delegate handler, Action<string> callback)
        {
            lock (_subscriptions)
            {
                _subscriptions.Add((kind, name, handler, callback));
            }
        }

        internal void Unsubscribe(string kind, string name, Delegate handler)
        {
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s => s.Kind == kind && s.Name == name && s.Handler.Equals(handler));
            }
        }

        internal void Raise(string kind, string name, string value)
        {
            List<Action<string>> callbacks;
            lock (_subscriptions)
            {
                callbacks = _subscriptions.Where(s => s.Kind == kind && s.Name == name).Select(s => s.Callback).ToList();
            }
            foreach (Action<string> callback in callbacks)
            {
                try
                {
                    callback(value);
                }
                catch (Exception)
                {
                    // A fault in the client's handler stays in the client; the controller goes on.
                }
            }
        }

        internal IList<string> Details()
        {
            lock (_subscriptions)
            {
                return _subscriptions.Select(s => $"{User}: {s.Kind} {s.Name}".TrimEnd()).ToList();
            }
        }

        internal void Clear()
        {
            lock (_subscriptions)
            {
                _subscriptions.Clear();
            }
        }
    }
}
