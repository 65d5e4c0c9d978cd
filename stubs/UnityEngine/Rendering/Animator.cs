// Stand-in for UnityEngine.Animator (engine state-machine animation): remembers the state it was asked to play; animates nothing.
namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        internal string m_StateName;

        public void Play(string stateName) { m_StateName = stateName; }
    }
}
