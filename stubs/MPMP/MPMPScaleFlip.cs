// Stand-in for the MPMP plug-in's MPMPScaleFlip (monoflow): mirrors its object by negating one axis of the local scale, once on Start unless FlipOnStart is cleared, and on each DoFlip.
using UnityEngine;

namespace monoflow
{
    public class MPMPScaleFlip : MonoBehaviour
    {
        public enum Axis { X, Y, Z }

        public Axis axisMode;
        public bool FlipOnStart = true;

        private void Start()
        {
            if (FlipOnStart) DoFlip();
        }

        public void DoFlip()
        {
            Vector3 scale = transform.localScale;
            scale[(int)axisMode] = -scale[(int)axisMode];
            transform.localScale = scale;
        }
    }
}
