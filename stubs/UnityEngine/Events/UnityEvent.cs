// Stand-in for UnityEngine.Events (engine events): UnityAction delegates and UnityEvent listener lists: the serialized (persistent) calls a scene holds, then the runtime listeners, each in the order added.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    [Serializable]
    public abstract class UnityEventBase
    {
        sealed class PersistentCall
        {
            public Type DelegateType;
            public Object Target;
            public MethodInfo Method;
        }

        readonly List<Delegate> m_Listeners = new List<Delegate>();
        readonly List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        protected void Add(Delegate d) { m_Listeners.Add(d); }
        protected void Remove(Delegate d) { m_Listeners.Remove(d); }
        /// <summary>Removes the runtime listeners; the serialized calls stay, as in the engine.</summary>
        public void RemoveAllListeners() { m_Listeners.Clear(); }

        /// <summary>A serialized call: a method of an engine object, kept when the object is copied by Instantiate.</summary>
        internal void AddPersistent(Delegate d)
        {
            if (!(d.Target is Object)) throw new ArgumentException("A persistent listener calls a method of an engine object.");
            m_PersistentCalls.Add(new PersistentCall { DelegateType = d.GetType(), Target = (Object)d.Target, Method = d.Method });
        }

        /// <summary>Instantiate's copy of the serialized calls, each target re-pointed by remap.</summary>
        internal void CopyPersistent(UnityEventBase source, Func<Object, Object> remap)
        {
            foreach (PersistentCall p in source.m_PersistentCalls)
                m_PersistentCalls.Add(new PersistentCall { DelegateType = p.DelegateType, Target = remap(p.Target), Method = p.Method });
        }

        protected void Call(Action<Delegate> call)
        {
            foreach (PersistentCall p in m_PersistentCalls.ToArray())
                if (p.Target) call(Delegate.CreateDelegate(p.DelegateType, p.Target, p.Method));
            foreach (Delegate d in m_Listeners.ToArray()) call(d);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void Invoke() { Call(d => ((UnityAction)d)()); }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }
        public void Invoke(T0 arg0) { Call(d => ((UnityAction<T0>)d)(arg0)); }
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { Remove(call); }
        public void Invoke(T0 arg0, T1 arg1) { Call(d => ((UnityAction<T0, T1>)d)(arg0, arg1)); }
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { Remove(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { Call(d => ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2)); }
    }
}
