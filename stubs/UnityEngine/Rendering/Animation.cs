// Stand-in for UnityEngine.Animation and AnimationState (engine legacy animation): holds the clip states it has; the clips are scene content, so a new Animation has none and plays nothing.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationState
    {
        float m_Speed = 1f;
        internal bool m_Enabled;

        public float speed { get { return m_Speed; } set { m_Speed = value; } }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        internal readonly List<AnimationState> m_States = new List<AnimationState>();

        public bool isPlaying
        {
            get
            {
                foreach (AnimationState state in m_States) if (state.m_Enabled) return true;
                return false;
            }
        }

        /// <summary>Plays the default (first) clip; false when there is none.</summary>
        public bool Play()
        {
            if (m_States.Count == 0) return false;
            m_States[0].m_Enabled = true;
            return true;
        }

        /// <summary>The clip states, as foreach over an Animation gives them.</summary>
        public IEnumerator GetEnumerator() { return m_States.ToArray().GetEnumerator(); }
    }
}
