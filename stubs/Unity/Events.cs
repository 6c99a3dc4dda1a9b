// Stand-in for UnityEngine.Events (UnityEvent) and for UnityEditor.Events.UnityEventTools, which the
// host uses as a scene file would: persistent listeners are copied by Instantiate, with their targets
// remapped into the clone.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal sealed class Listener
        {
            internal Delegate target;
            internal bool hasArgument;
            internal object argument;
        }

        internal List<Listener> persistent = new List<Listener>();

        internal void AddPersistent(Delegate d, bool hasArgument = false, object argument = null)
        {
            persistent.Add(new Listener { target = d, hasArgument = hasArgument, argument = argument });
        }

        internal UnityEventBase CloneRemapped(IDictionary<object, object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType());
            foreach (Listener l in persistent)
            {
                Delegate d = l.target;
                if (d.Target is Object o && map.TryGetValue(o, out object mapped))
                {
                    d = Delegate.CreateDelegate(d.GetType(), mapped, d.Method);
                }
                copy.persistent.Add(new Listener { target = d, hasArgument = l.hasArgument, argument = l.argument });
            }
            return copy;
        }

        protected void Dispatch(object[] args)
        {
            foreach (Listener l in persistent.ToList())
            {
                if (l.target.Target is Object o && !o)
                {
                    continue;
                }
                Call(l.target, l.hasArgument ? new[] { l.argument } : args);
            }
        }

        static void Call(Delegate d, object[] args)
        {
            switch (d)
            {
                case UnityAction a:
                    a();
                    break;
                case UnityAction<int> a:
                    a((int)args[0]);
                    break;
                case UnityAction<bool> a:
                    a((bool)args[0]);
                    break;
                case UnityAction<string> a:
                    a((string)args[0]);
                    break;
                case UnityAction<float> a:
                    a((float)args[0]);
                    break;
                default:
                    try
                    {
                        d.DynamicInvoke(args.Take(d.Method.GetParameters().Length).ToArray());
                    }
                    catch (System.Reflection.TargetInvocationException e)
                    {
                        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                    break;
            }
        }
    }

    public class UnityEvent : UnityEventBase
    {
        /// <summary>
        /// Invoke runs only the persistent listeners that UnityEventTools added or that Instantiate
        /// copied. Unlike Unity's UnityEvent, this class has no AddListener, so no runtime
        /// listeners are ever called.
        /// </summary>
        public void Invoke()
        {
            Dispatch(new object[0]);
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void Invoke(T0 arg0)
        {
            Dispatch(new object[] { arg0 });
        }
    }
}

namespace UnityEditor.Events
{
    using UnityEngine.Events;

    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call)
        {
            unityEvent.AddPersistent(call);
        }

        public static void AddVoidPersistentListener(UnityEventBase unityEvent, UnityAction call)
        {
            unityEvent.AddPersistent(call);
        }

        public static void AddIntPersistentListener(UnityEventBase unityEvent, UnityAction<int> call, int argument)
        {
            unityEvent.AddPersistent(call, true, argument);
        }

        public static void AddBoolPersistentListener(UnityEventBase unityEvent, UnityAction<bool> call, bool argument)
        {
            unityEvent.AddPersistent(call, true, argument);
        }
    }
}
