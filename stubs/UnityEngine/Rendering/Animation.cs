// Stand-in for UnityEngine.Animation and AnimationState (engine legacy animation): plays its default clip once, advancing the state's time by deltaTime × speed each frame, sending the clip's events to the object's scripts as their times pass and stopping at the clip's end; it animates no properties.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class AnimationState
    {
        internal readonly AnimationClip m_Clip;
        float m_Speed = 1f;
        internal float m_Time;
        internal int m_NextEvent;
        internal bool m_Enabled;

        internal AnimationState(AnimationClip clip) { m_Clip = clip; }

        public float speed { get { return m_Speed; } set { m_Speed = value; } }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        AnimationClip m_Clip;
        /// <summary>The added clips; Instantiate copies this list, and the copy makes states of its own from it.</summary>
        List<AnimationClip> m_Clips = new List<AnimationClip>();
        readonly List<AnimationState> m_States = new List<AnimationState>();

        /// <summary>The default clip, which Play() plays.</summary>
        public AnimationClip clip { get { return m_Clip; } set { m_Clip = value; } }

        public bool isPlaying { get { return States().Any(s => s.m_Enabled); } }

        /// <summary>Adds a state for the clip. The stand-in finds states by their clip, so the name is not kept.</summary>
        public void AddClip(AnimationClip clip, string newName) { m_Clips.Add(clip); }

        List<AnimationState> States()
        {
            while (m_States.Count < m_Clips.Count) m_States.Add(new AnimationState(m_Clips[m_States.Count]));
            return m_States;
        }

        /// <summary>Plays the default clip; false when there is none or it was not added.</summary>
        public bool Play()
        {
            AnimationState state = m_Clip == null ? null : States().FirstOrDefault(s => s.m_Clip == m_Clip);
            if (state == null) return false;
            state.m_Enabled = true;
            return true;
        }

        /// <summary>The clip states, as foreach over an Animation gives them.</summary>
        public IEnumerator GetEnumerator() { return States().ToArray().GetEnumerator(); }

        /// <summary>The frame's animation step: every enabled Animation on an active object advances its playing states.</summary>
        internal static void AdvanceAll()
        {
            foreach (GameObject go in Engine.GameObjects)
            {
                if (!go.activeInHierarchy) continue;
                foreach (Animation animation in go.GetComponents<Animation>()) if (animation.m_Enabled) animation.Advance(Time.deltaTime);
            }
        }

        void Advance(float deltaTime)
        {
            foreach (AnimationState state in States().ToArray())
            {
                if (!state.m_Enabled) continue;
                state.m_Time += deltaTime * state.speed;
                List<AnimationEvent> events = state.m_Clip.m_Events;
                while (state.m_NextEvent < events.Count && events[state.m_NextEvent].time <= state.m_Time) SendEvent(events[state.m_NextEvent++]);
                if (state.m_Time < state.m_Clip.length) continue;
                state.m_Enabled = false;
                state.m_Time = 0f;
                state.m_NextEvent = 0;
            }
        }

        /// <summary>Calls the event's function on every script of this object that has it, as SendMessage does.</summary>
        void SendEvent(AnimationEvent evt)
        {
            bool received = false;
            foreach (MonoBehaviour b in GetComponents<MonoBehaviour>())
            {
                if (b.GetType().GetMethod(evt.functionName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic) == null) continue;
                received = true;
                Engine.CallMessage(b, evt.functionName, evt);
            }
            if (!received) Debug.LogError("AnimationEvent '" + evt.functionName + "' on animation '" + name + "' has no receiver! Are you missing a component?");
        }
    }
}
