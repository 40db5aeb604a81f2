using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Torlalor.UpdateManager.Utilities
{
    /// <summary>
    /// Keeps the subscribers of each event and calls them on the thread that fires the event.
    /// </summary>
    /// <typeparam name="TEvent">The type that names the events.</typeparam>
    public abstract class EventPublisher<TEvent> : DisposableObject
    {
        private readonly object _subscribersLock = new object();
        private readonly Dictionary<TEvent, List<Delegate>> _subscribers = new Dictionary<TEvent, List<Delegate>>();

        /// <summary>
        /// Adds a subscriber to the given event.
        /// </summary>
        protected void AddEventSubscriber(TEvent eventName, Delegate subscriber)
        {
            if (subscriber == null)
            {
                return;
            }
            lock (_subscribersLock)
            {
                List<Delegate> list;
                if (!_subscribers.TryGetValue(eventName, out list))
                {
                    list = new List<Delegate>();
                    _subscribers.Add(eventName, list);
                }
                list.Add(subscriber);
            }
        }

        /// <summary>
        /// Removes a subscriber from the given event.
        /// </summary>
        protected void RemoveEventSubscriber(TEvent eventName, Delegate subscriber)
        {
            lock (_subscribersLock)
            {
                List<Delegate> list;
                if (subscriber != null && _subscribers.TryGetValue(eventName, out list))
                {
                    list.Remove(subscriber);
                }
            }
        }

        /// <summary>
        /// Calls every subscriber of the given event with this object as sender. The subscribers
        /// are copied first, so a subscriber may unsubscribe while the event fires.
        /// </summary>
        protected void FireEvent(TEvent eventName, EventArgs args)
        {
            Delegate[] subscribers;
            lock (_subscribersLock)
            {
                List<Delegate> list;
                if (!_subscribers.TryGetValue(eventName, out list))
                {
                    return;
                }
                subscribers = list.ToArray();
            }
            foreach (Delegate subscriber in subscribers)
            {
                try
                {
                    subscriber.DynamicInvoke(this, args);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }

        /// <summary>
        /// Drops all subscribers.
        /// </summary>
        protected override void Cleanup()
        {
            lock (_subscribersLock)
            {
                _subscribers.Clear();
            }
        }
    }
}
