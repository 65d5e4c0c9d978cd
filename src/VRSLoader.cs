using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Reads room packages (.vrs). A package is a zip archive holding metadata.json (string values
/// such as "Name" and "Description"), preview.jpg, music.mp3 and the engine's 3D scene. It is
/// unpacked into a folder of its own under the temporary cache, stamped with the package's write
/// time, and unpacked again when the package changes; the files are read from that folder.
/// </summary>
public static class VRSLoader
{
    private const string _metaDataFileName = "metadata.json";
    private const string _previewImageFileName = "preview.jpg";
    private const string _backgroundMusicFileName = "music.mp3";

    public static VRS LoadVRS(string path)
    {
        return new VRS(path);
    }

    /// <summary>The package's metadata; empty when it has none.</summary>
    public static Dictionary<string, string> LoadVRSMetaData(string path)
    {
        string metaDataPath = Path.Combine(GetPackageFolder(path), _metaDataFileName);
        if (!File.Exists(metaDataPath))
        {
            return new Dictionary<string, string>();
        }
        return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(metaDataPath));
    }

    /// <summary>Where the package's preview picture lies; the file exists only if the package has one.</summary>
    public static string GetVRSPreviewImageFilePath(string path)
    {
        return Path.Combine(GetPackageFolder(path), _previewImageFileName);
    }

    /// <summary>Where the package's background music lies; the file exists only if the package has one.</summary>
    public static string GetVRSBackgroundMusicFilePath(string path)
    {
        return Path.Combine(GetPackageFolder(path), _backgroundMusicFileName);
    }

    /// <summary>
    /// The package's scene as an inactive object for the caller to instantiate, named for the
    /// scene, or null when the package is missing or holds no scene. The engine loads it from the
    /// package as an asset bundle.
    /// </summary>
    public static GameObject LoadVRS3DScene(string path, string name)
    {
        AssetBundle bundle = AssetBundle.LoadFromFile(path);
        if (bundle == null)
        {
            return null;
        }
        GameObject[] scenes = bundle.LoadAllAssets<GameObject>();
        bundle.Unload(false);
        if (scenes.Length == 0)
        {
            return null;
        }
        GameObject scene = scenes[0];
        scene.name = string.IsNullOrEmpty(name) ? Path.GetFileNameWithoutExtension(path) : name;
        scene.SetActive(false);
        return scene;
    }

    private static string GetPackageFolder(string path)
    {
        DirectoryInfo folder = new DirectoryInfo(Path.Combine(Application.temporaryCachePath, "vrs", Path.GetFileName(path)));
        System.DateTime packageTime = File.GetLastWriteTime(path);
        if (!folder.Exists || folder.LastWriteTime != packageTime)
        {
            if (folder.Exists)
            {
                folder.Delete(true);
            }
            folder.Create();
            new FastZip().ExtractZip(path, folder.FullName, null);
            Directory.SetLastWriteTime(folder.FullName, packageTime);
        }
        return folder.FullName;
    }
}
