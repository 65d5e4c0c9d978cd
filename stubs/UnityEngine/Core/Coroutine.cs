// Stand-in for the engine's coroutine scheduler and yield instructions (Coroutine, WaitForSeconds, WaitForEndOfFrame, WaitUntil, WaitWhile, CustomYieldInstruction, AsyncOperation).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return !m_Predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return m_Predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Unless the engine sets this, an operation counts as done from the start, so a routine
        /// waiting on it is never held back; Unity's operations report done only when their work
        /// completes.
        /// </summary>
        internal Func<bool> m_IsDone = () => true;
        internal Func<float> m_Progress;
        public bool isDone { get { return m_IsDone(); } }
        public float progress { get { return m_Progress != null ? m_Progress() : (isDone ? 1f : 0f); } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Waiting;
        internal float m_WaitUntil;
        internal bool m_Done;
        internal int m_LastFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Stack.Push(routine);
        }

        /// <summary>Whether the current yield still holds the routine back.</summary>
        bool Blocked(bool endOfFrame)
        {
            object w = m_Waiting;
            if (w == null) return false;
            if (w is WaitForSeconds) return Time.time < m_WaitUntil;
            if (w is WaitForEndOfFrame) return !endOfFrame;
            if (w is CustomYieldInstruction) return ((CustomYieldInstruction)w).keepWaiting;
            if (w is AsyncOperation) return !((AsyncOperation)w).isDone;
            if (w is Coroutine) return !((Coroutine)w).m_Done;
            return false;
        }

        internal void Resume(bool endOfFrame)
        {
            if (m_Done || (m_Waiting is WaitForEndOfFrame) != endOfFrame) return;
            if (!endOfFrame && m_LastFrame == Time.frameCount) return;
            if (Blocked(endOfFrame)) return;
            Step();
        }

        internal void Step()
        {
            m_Waiting = null;
            m_LastFrame = Time.frameCount;
            while (m_Stack.Count > 0)
            {
                IEnumerator top = m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Engine.Report(e);
                    Finish();
                    return;
                }
                if (!more) { m_Stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator && !(y is CustomYieldInstruction)) { m_Stack.Push((IEnumerator)y); continue; }
                m_Waiting = y;
                if (y is WaitForSeconds) m_WaitUntil = Time.time + ((WaitForSeconds)y).m_Seconds;
                return;
            }
            Finish();
        }

        void Finish()
        {
            m_Done = true;
            m_Owner.m_Coroutines.Remove(this);
        }
    }
}
