// Stand-in for the Unity engine (UnityEngine.Events and UnityEditor.Events): UnityEvent with the
// runtime listeners code adds and the persistent ones a scene sets, which survive
// RemoveAllListeners and are pointed at the clone when the object is instantiated.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal List<Delegate> persistent = new List<Delegate>();
        internal List<Delegate> runtime = new List<Delegate>();

        public void RemoveAllListeners()
        {
            runtime.Clear();
        }

        public int GetPersistentEventCount() => persistent.Count;

        internal void AddPersistent(Delegate call)
        {
            persistent.Add(call);
        }

        internal UnityEventBase CloneFor(Func<object, object> remap)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (var call in persistent)
            {
                object target = remap(call.Target);
                copy.persistent.Add(target == call.Target ? call : Delegate.CreateDelegate(call.GetType(), target, call.Method));
            }
            return copy;
        }

        protected void InvokeAll(object[] args)
        {
            foreach (var call in persistent.Concat(runtime).ToList())
            {
                try
                {
                    call.DynamicInvoke(call.Method.GetParameters().Length == 0 && call is UnityAction ? null : args);
                }
                catch (System.Reflection.TargetInvocationException e)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            runtime.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            runtime.Remove(call);
        }

        public void Invoke()
        {
            InvokeAll(null);
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            runtime.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            runtime.Remove(call);
        }

        public void Invoke(T0 arg0)
        {
            InvokeAll(new object[] { arg0 });
        }
    }
}

namespace UnityEditor.Events
{
    using UnityEngine;
    using UnityEngine.Events;

    /// <summary>The host's way to wire a control to its handler, as a scene's inspector would.</summary>
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call)
        {
            unityEvent.AddPersistent(call);
        }

        public static void AddPersistentListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call)
        {
            unityEvent.AddPersistent(call);
        }

        /// <summary>A handler with no argument on an event that has one (a toggle's or slider's change).</summary>
        public static void AddVoidPersistentListener(UnityEventBase unityEvent, UnityAction call)
        {
            unityEvent.AddPersistent(call);
        }

        /// <summary>A handler that takes a number fixed in the scene.</summary>
        public static void AddIntPersistentListener(UnityEventBase unityEvent, UnityAction<int> call, int argument)
        {
            unityEvent.AddPersistent(new ArgumentCall<int>(call, argument).Action);
        }

        /// <summary>A handler that takes a bool fixed in the scene, such as GameObject.SetActive.</summary>
        public static void AddBoolPersistentListener(UnityEventBase unityEvent, UnityAction<bool> call, bool argument)
        {
            unityEvent.AddPersistent(new ArgumentCall<bool>(call, argument).Action);
        }

        /// <summary>A handler that takes a string fixed in the scene.</summary>
        public static void AddStringPersistentListener(UnityEventBase unityEvent, UnityAction<string> call, string argument)
        {
            unityEvent.AddPersistent(new ArgumentCall<string>(call, argument).Action);
        }

        /// <summary>A handler that takes one object argument fixed in the scene, such as the toggle itself.</summary>
        public static void AddObjectPersistentListener<T>(UnityEventBase unityEvent, UnityAction<T> call, T argument) where T : Object
        {
            unityEvent.AddPersistent(new ArgumentCall<T>(call, argument).Action);
        }

        sealed class ArgumentCall<T>
        {
            readonly UnityAction<T> call;
            readonly T argument;

            public ArgumentCall(UnityAction<T> call, T argument)
            {
                this.call = call;
                this.argument = argument;
            }

            public UnityAction Action => Run;

            void Run()
            {
                call(argument);
            }
        }
    }
}
