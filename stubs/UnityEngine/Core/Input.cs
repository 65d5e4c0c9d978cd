// Stand-in for UnityEngine.Input and Cursor (engine input): no keys, no touches, no buttons, no gyroscope movement.
namespace UnityEngine
{
    /// <summary>
    /// All input is empty: keys, buttons and the mouse give false or zero, there are no touches,
    /// GetTouch always throws, and the gyroscope never moves, unlike the engine's real devices.
    /// </summary>
    public enum KeyCode { None = 0, A = 97, D = 100, S = 115, W = 119, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289 }
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public sealed class Gyroscope
    {
        public bool enabled { get; set; }
        public Quaternion attitude { get { return Quaternion.identity; } }
        public Vector3 rotationRateUnbiased { get { return Vector3.zero; } }
    }

    public static class Input
    {
        static readonly Gyroscope s_Gyro = new Gyroscope();
        public static Gyroscope gyro { get { return s_Gyro; } }
        public static Vector3 mousePosition { get { return Vector3.zero; } }
        public static Vector2 mouseScrollDelta { get { return Vector2.zero; } }
        public static Touch[] touches { get { return new Touch[0]; } }
        public static int touchCount { get { return 0; } }
        public static Touch GetTouch(int index) { throw new System.ArgumentException("Index out of bounds."); }
        public static bool GetKeyDown(KeyCode key) { return false; }
        public static bool GetKeyDown(string name) { return false; }
        public static bool GetKeyUp(KeyCode key) { return false; }
        public static bool GetButton(string buttonName) { return false; }
        public static float GetAxis(string axisName) { return 0f; }
        public static bool GetMouseButton(int button) { return false; }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static string[] GetJoystickNames() { return new string[0]; }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }
}
