/*
 * Builds the list of VRMediaItems from every *.vrs file found directly inside two "vrs" folders.
 * Init clears the list and scans again, so a repeated call rebuilds it from scratch. Items whose
 * FileItem is null are dropped, and the rest get DoInit before they are added.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;


public class VRSManager
{
    private List<string> _vrsLocations = new List<string>();

    private List<VRMediaItem> _vrsMediaItems = new List<VRMediaItem>();

    public VRSManager()
    {

    }

    public void Init()
    {
        _vrsMediaItems.Clear();

        _vrsLocations.Clear();
        // The streaming-assets items come before the persistent-data items in the list.
        _vrsLocations.Add(Application.streamingAssetsPath + "/vrs");
        _vrsLocations.Add(Application.persistentDataPath + "/vrs");

        foreach (var path in _vrsLocations)
        {
            AddVRSFromFolder(path);
        }
    }


    private void AddVRSFromFolder(string path)
    {
        DirectoryInfo dir = new DirectoryInfo(path);

        // A folder that does not exist is skipped without an error.
        if (dir.Exists)
        {
            FileInfo[] vrsFiles = dir.GetFiles("*.vrs", SearchOption.TopDirectoryOnly); // search for all *.vrs files in vrs folder

            foreach (var item in vrsFiles)
            {
                var newMediaItem = new VRMediaItem(item.FullName);
                if(newMediaItem.FileItem != null)
                {
                    newMediaItem.FileItem.DoInit();
                    _vrsMediaItems.Add(newMediaItem);
                }
            }
        }
    }

    public List<VRMediaItem> GetAllVRSMediaItems()
    {
        // Returns the live list itself, so the next Init clears what callers hold.
        return _vrsMediaItems;
    }


}
