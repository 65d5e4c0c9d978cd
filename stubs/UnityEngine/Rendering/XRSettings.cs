// Stand-in for UnityEngine.XR.XRSettings (engine VR switch): no VR device is loaded here, so XR cannot be switched on and no device is active.
namespace UnityEngine.XR
{
    public static class XRSettings
    {
        /// <summary>
        /// Whether XR is on. As in the engine, switching it on needs a loaded VR device; the stand-in
        /// loads none, so it stays off.
        /// </summary>
        public static bool enabled
        {
            get { return false; }
            set { }
        }

        public static bool isDeviceActive { get { return false; } }
    }
}
