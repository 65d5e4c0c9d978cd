// Stand-in for the MPMP plug-in's VRVideoMode (monoflow): which part of a stereo video frame an eye's surface shows.
namespace monoflow
{
    public enum VRVideoMode { LEFT, RIGHT, TOP, BOTTOM }
}
