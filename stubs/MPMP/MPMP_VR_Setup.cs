// Stand-in for the MPMP plug-in's MPMP_VR_Setup (monoflow): keeps the stereo video mode it is given; shows nothing.
using UnityEngine;

namespace monoflow
{
    public class MPMP_VR_Setup : MonoBehaviour
    {
        private VRVideoMode _videoMode;

        public void UpdateVideoMode(VRVideoMode mode)
        {
            _videoMode = mode;
        }
    }
}
