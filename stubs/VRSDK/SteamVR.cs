// Stand-in for the SteamVR plug-in's SteamVR class (global namespace): an enabled flag and a dispose that has nothing to release, as no headset runtime is present.
public class SteamVR
{
    public static bool enabled { get; set; }

    public static void SafeDispose()
    {
    }
}
