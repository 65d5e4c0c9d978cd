using UnityEngine;

/// <summary>
/// What kind of device the program runs on, from the engine's platform and system information.
/// </summary>
public static class DeviceDetector
{
    public static bool IsAndroid { get { return Application.platform == RuntimePlatform.Android; } }

    public static bool IsIOS { get { return Application.platform == RuntimePlatform.IPhonePlayer; } }

    public static bool IsWebVR { get { return Application.platform == RuntimePlatform.WebGLPlayer; } }

    public static bool IsMobileTouchable { get { return IsAndroid || IsIOS; } }

    public static bool IsOculusGo { get { return IsAndroid && SystemInfo.deviceModel.Contains("Oculus"); } }

    public static bool IsAndroidHMD { get { return IsOculusGo; } }
}
