// Stand-in for the Oculus SDK's OVRInput (global namespace): no controller is connected, so no button is ever released.
public static class OVRInput
{
    public enum Button { Two, DpadLeft, DpadRight, Back }

    public enum Controller { Active }

    public static void Update()
    {
    }

    public static bool GetUp(Button button, Controller controller)
    {
        return false;
    }
}
