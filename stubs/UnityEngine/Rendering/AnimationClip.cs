// Stand-in for UnityEngine.AnimationClip and AnimationEvent (engine animation data): a length and the events sent at their times; it keeps no curves, so the length is set, not read from them.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; }
    }

    public sealed class AnimationClip : Object
    {
        /// <summary>The events in time order; those of equal time in the order they were added.</summary>
        internal readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();

        public float length { get; set; }

        public void AddEvent(AnimationEvent evt)
        {
            int i = m_Events.Count;
            while (i > 0 && m_Events[i - 1].time > evt.time) i--;
            m_Events.Insert(i, new AnimationEvent { time = evt.time, functionName = evt.functionName });
        }
    }
}
