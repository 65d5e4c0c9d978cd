/*
 * On quit, deletes the Temp folder under the temporary cache path with all its contents, and logs
 * instead of throwing if that fails.
 */
using System;
using UnityEngine;
using System.IO;

public class DeleteTempHelper : MonoBehaviour
{
    private void OnApplicationQuit()
    {
        string tmpPath = Application.temporaryCachePath + "/Temp";
        try
        {
            Directory.Delete(tmpPath, true);
        }
        catch (Exception)
        {
            Debug.Log("Deletion of temporary project files failed!");
        }
    }
}
