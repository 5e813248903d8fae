using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;



namespace expo
{
	/// <summary>
	/// A publish and subscribe hub that keeps each sender through a weak reference and removes
	/// entries whose sender has been collected.
	/// </summary>
	public class MessageHub
    {
        internal class Handler
        {
            public Delegate Action { get; set; }
            public WeakReference Sender { get; set; }
            public Type Type { get; set; }
        }

        internal object locker = new object();
        internal List<Handler> handlers = new List<Handler>();

        /// <summary>
        /// Default Message Hub singleton.
        /// </summary>
        public static readonly MessageHub Current = new MessageHub();

        /// <summary>
        /// Send a message.
        /// </summary>
        /// <param name="data">Data.</param>
        /// <typeparam name="T">Type of data.</typeparam>
        public void Publish<T>(T data = default(T))
        {
            Publish(this, data);
        }

        /// <summary>
        /// Send a message.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="data">Data.</param>
        /// <typeparam name="T">Type of data.</typeparam>
        public void Publish<T>(object sender, T data = default(T))
        {
            // Handlers are collected under the lock but invoked outside it, so a handler may
            // subscribe or unsubscribe without deadlocking. The count is read before taking the
            // lock.
            var toNotify = new List<Handler>(handlers.Count);
            var toRemove = new List<Handler>(handlers.Count);

            lock (locker)
            {
                foreach (var handler in handlers)
                {
                    if (!handler.Sender.IsAlive)
                    {
                        toRemove.Add(handler);
                    }
                    else if (handler.Type.GetTypeInfo().IsAssignableFrom(typeof(T).GetTypeInfo()))
                    {
                        toNotify.Add(handler);
                    }
                }

                foreach (var handler in toRemove)
                {
                    handlers.Remove(handler);
                }
            }

            foreach (var handler in toNotify)
            {
                ((Action<T>)handler.Action)(data);
            }
        }

        /// <summary>
        /// Subscribe a specified handler of given type.
        /// </summary>
        /// <param name="handler">Handler.</param>
        /// <typeparam name="T">Type.</typeparam>
        public void Subscribe<T>(Action<T> handler)
        {
            Subscribe(this, handler);
        }

        /// <summary>
        /// Subscribe a specified handler of given type.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="handler">Handler.</param>
        /// <typeparam name="T">Type.</typeparam>
        public void Subscribe<T>(object sender, Action<T> handler)
        {
            var newHandler = new Handler
            {
                Action = handler,
                Sender = new WeakReference(sender),
                Type = typeof(T)
            };

            lock (locker)
            {
                handlers.Add(newHandler);
            }
        }

        /// <summary>
        /// Unsubscribe this instance.
        /// </summary>
        public void Unsubscribe()
        {
            Unsubscribe(this);
        }

        /// <summary>
        /// Unsubscribe the given instance.
        /// </summary>
        /// <param name="sender">Sender.</param>
        public void Unsubscribe(object sender)
        {
            lock (locker)
            {
                // Dead handlers are pruned here as well. Iterating over a copy allows removal
                // inside the loop.
                foreach (var handler in handlers.ToList().Where(a => !a.Sender.IsAlive || a.Sender.Target.Equals(sender)))
                {
                    handlers.Remove(handler);
                }
            }
        }

        /// <summary>
        /// Unsubscribe the given instance of type, if any.
        /// </summary>
        public void Unsubscribe<T>()
        {
            Unsubscribe<T>(this, null);
        }

        /// <summary>
        /// Unsubscribe the given instance of type, if any.
        /// </summary>
        /// <param name="handler">Handler.</param>
        /// <typeparam name="T">Type.</typeparam>
        public void Unsubscribe<T>(Action<T> handler = null)
        {
            Unsubscribe(this, handler);
        }

        /// <summary>
        /// Unsubscribe the given instance of type, if any.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="handler">Handler.</param>
        /// <typeparam name="T">Type.</typeparam>
        public void Unsubscribe<T>(object sender, Action<T> handler = null)
        {
            lock (locker)
            {
                // Dead handlers are always removed, even those of other types.
                var toRemove = handlers.Where(a => !a.Sender.IsAlive || (a.Sender.Target.Equals(sender) && a.Type == typeof(T)));

                if (handler != null)
                {
                    toRemove = toRemove.Where(a => a.Action.Equals(handler));
                }

                foreach (var handlerToRemove in toRemove.ToList())
                {
                    handlers.Remove(handlerToRemove);
                }
            }
        }
    }
}
