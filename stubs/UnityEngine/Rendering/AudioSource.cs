// Stand-in for UnityEngine.AudioSource (engine sound emitter): holds the mix settings the code sets; plays no sound.
namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        float m_Volume = 1f;
        float m_SpatialBlend;
        float m_DopplerLevel = 1f;

        /// <summary>0 to 1, clamped as in the engine.</summary>
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        /// <summary>0 (2D) to 1 (3D), clamped as in the engine.</summary>
        public float spatialBlend { get { return m_SpatialBlend; } set { m_SpatialBlend = Mathf.Clamp01(value); } }
        /// <summary>0 to 5, clamped as in the engine.</summary>
        public float dopplerLevel { get { return m_DopplerLevel; } set { m_DopplerLevel = Mathf.Clamp(value, 0f, 5f); } }
    }
}
