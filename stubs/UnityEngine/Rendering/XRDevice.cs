// Stand-in for UnityEngine.XR.XRDevice and TrackingSpaceType (engine VR headset): no headset is present.
namespace UnityEngine.XR
{
    public enum TrackingSpaceType { Stationary = 0, RoomScale = 1 }

    public static class XRDevice
    {
        public static bool isPresent { get { return false; } }

        /// <summary>False: with no device, the tracking space cannot be set.</summary>
        public static bool SetTrackingSpaceType(TrackingSpaceType trackingSpaceType) { return false; }
    }
}
