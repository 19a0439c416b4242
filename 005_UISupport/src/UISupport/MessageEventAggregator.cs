/*
 * Delivers messages of type T to subscribed handlers. Subscribe wraps each handler in a
 * Subscription that keeps the handler's method and only a weak reference to its target object.
 * Publish rebuilds a delegate from each Subscription at send time and skips handlers whose target
 * has been collected. Every operation keys the dictionary by typeof(T), so one aggregator holds a
 * single list, and disposing a Subscription removes it from that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Peldenor.UISupport
{
    public class MessageEventAggregator<T>
    {
        /// <summary>
        /// The lists inside are copied, added to and removed from under lockObj.
        /// </summary>
        private Dictionary<Type, IList<Subscription<T>>> subscribers;
        readonly object lockObj = new object();

        public MessageEventAggregator()
        {
            subscribers = new Dictionary<Type, IList<Subscription<T>>>();
        }

        public void Publish(T message)
        {
            Type key = typeof(T);

            if (subscribers.ContainsKey(key))
            {
                IList<Subscription<T>> _subscribers;

                lock (lockObj)
                {
                    // Copying the list under the lock lets handlers subscribe or unsubscribe
                    // during delivery without changing the list being enumerated.
                    _subscribers = new List<Subscription<T>>(
                        subscribers[key].Cast<Subscription<T>>()
                    );
                }

                foreach (var subscriber in _subscribers)
                {
                    // A null delegate means the handler's target object was garbage-collected, so
                    // that handler is skipped.
                    var _subscriber = subscriber.CreatAction();
                    if(_subscriber != null)
                    _subscriber(message);
                }
            }
        }

        public Subscription<T> Subscribe(Action<T> action)
        {
            Type key = typeof(T);
            IList<Subscription<T>> subList;

            // The Subscription is returned so the caller can later pass it to UnSubscribe or
            // dispose it.
            Subscription<T> subscription = new Subscription<T>(action, this);

            lock (lockObj)
            {
                //if TryGetValue fails or can't find the key, it return null otherwise it return type list of subscription
                if (!subscribers.TryGetValue(key, out subList))
                {
                    subList = new List<Subscription<T>>();
                    subList.Add(subscription);//if it fails then add a new type and action
                    subscribers.Add(key, subList);
                }
                else
                    subList.Add(subscription);//if it didn't fail then add the new action to the subscription
            }

            return subscription;
        }

        public void UnSubscribe(Subscription<T> subscription)
        {
            Type key = typeof(T);
            if (subscribers.ContainsKey(key))
            {
                lock (lockObj)
                {
                    subscribers[key].Remove(subscription);
                }
                subscription = null;
            }
        }
    }


    public class Subscription<T> : IDisposable
    {
        public readonly System.Reflection.MethodInfo MethodInfo;
        private readonly MessageEventAggregator<T> EventAggregator;
        public readonly WeakReference TargetObjet;
        public readonly bool IsStatic;
        private readonly object closureTarget;
        bool isDisposed;

        /// <summary>
        /// A null Target marks a static handler. Compiler-generated targets, such as those created
        /// for lambdas that capture variables, are also held strongly in closureTarget. Nothing
        /// else references them, so with only the weak reference they would be lost at the next
        /// collection.
        /// </summary>
        public Subscription(Action<T> action, MessageEventAggregator<T> eventAggregator)
        {
            MethodInfo = action.Method;
            if (action.Target == null) IsStatic = true;
            TargetObjet = new WeakReference(action.Target);
            if (action.Target != null && action.Target.GetType().IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false))
                closureTarget = action.Target;
            EventAggregator = eventAggregator;
        }

		~Subscription() 
		{
			if (!isDisposed)
				this.Dispose();
		}

        public void Dispose()
        {
            EventAggregator.UnSubscribe(this);
            isDisposed = true;
        }

        /// <summary>
        /// Builds a new delegate on each call from the stored method and the live target. It
        /// returns null once an instance target has been collected.
        /// </summary>
        public System.Action<T> CreatAction()
        {
            if (TargetObjet.Target != null && TargetObjet.IsAlive)
            {
                return (System.Action<T>)System.Delegate.CreateDelegate(typeof(System.Action<T>), TargetObjet.Target, MethodInfo);
            }

            if (IsStatic)
            {
                return (System.Action<T>)System.Delegate.CreateDelegate(typeof(System.Action<T>), MethodInfo);
            }

            return null;
        }
    }
}
