// Stand-in for the Oculus SDK's OVRManager (global namespace): no headset, so there is never an instance, and the platform quit dialog has nowhere to show.
using UnityEngine;

public class OVRManager : MonoBehaviour
{
    public static OVRManager instance { get { return null; } }

    public static void PlatformUIConfirmQuit()
    {
    }
}
