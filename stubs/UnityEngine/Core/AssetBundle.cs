// Stand-in for UnityEngine.AssetBundle (the engine's asset packages). A package's 3D scene is engine content, which this stand-in can't build:
// every package hands out the blank placeholder scene that the host registers, built anew for each load; nothing of the file is read.
using System;
using System.IO;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        static Func<GameObject> s_Scene;

        /// <summary>Registers what a package's scene holds: the builder creates its root object and content (the host's part, as with its scenes).</summary>
        public static void RegisterScene(Func<GameObject> build) { s_Scene = build; }

        /// <summary>The package at path; null when there is no such file.</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            return File.Exists(path) ? new AssetBundle() : null;
        }

        /// <summary>The package's objects of type T: its scene, when one is registered.</summary>
        public T[] LoadAllAssets<T>() where T : Object
        {
            GameObject scene = typeof(T).IsAssignableFrom(typeof(GameObject)) && s_Scene != null ? s_Scene() : null;
            return scene != null ? new[] { (T)(Object)scene } : new T[0];
        }

        public void Unload(bool unloadAllLoadedObjects) { }
    }
}
