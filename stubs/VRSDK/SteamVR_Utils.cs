// Stand-in for the SteamVR plug-in's SteamVR_Utils (global namespace): the one matrix helper src calls.
using UnityEngine;

public static class SteamVR_Utils
{
    /// <summary>The translation column of the matrix.</summary>
    public static Vector3 GetPosition(Matrix4x4 matrix)
    {
        return new Vector3(matrix.m03, matrix.m13, matrix.m23);
    }
}
