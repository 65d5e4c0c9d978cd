// Stand-in for UnityEngine.SceneManagement (engine scene loading): builds the scene that the host registered under a name, destroying the objects of the one before.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }
        public int handle { get { return m_Handle; } }
        public string name { get { string n; return SceneManager.s_Names.TryGetValue(m_Handle, out n) ? n : null; } }
        public bool isLoaded { get { return SceneManager.s_Names.ContainsKey(m_Handle); } }
        public bool IsValid() { return isLoaded; }
        public override string ToString() { return name; }
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        internal static readonly Dictionary<int, string> s_Names = new Dictionary<int, string>();
        static int s_NextHandle = 1;
        static int s_Active;
        static string s_Pending;
        internal static int s_BuildingHandle;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        /// <summary>Registers what a scene holds: the builder creates the scene's root objects and components (the host's part, as the engine's scene files are).</summary>
        public static void RegisterScene(string name, Action build) { s_Builders[name] = build; }

        public static Scene GetActiveScene() { return new Scene(s_Active); }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        /// <summary>
        /// The mode is ignored in this stub: every load unloads all loaded scenes first, and
        /// sceneLoaded always reports Single, unlike Unity, where Additive keeps the loaded scenes
        /// and adds the new one.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (!s_Builders.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            s_Pending = sceneName;
        }
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            LoadScene(sceneName);
            string pending = sceneName;
            return new AsyncOperation { m_IsDone = () => s_Pending != pending };
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            foreach (KeyValuePair<int, string> scene in s_Names.ToArray()) if (scene.Value == sceneName) Unload(scene.Key);
            return new AsyncOperation();
        }

        static void Unload(int handle)
        {
            foreach (GameObject go in Engine.GameObjects)
                if (go.transform.parent == null && !go.m_DontDestroy && go.m_SceneHandle == handle) go.DestroyNow();
            if (sceneUnloaded != null) sceneUnloaded(new Scene(handle));
            s_Names.Remove(handle);
        }

        /// <summary>Carries out the load that LoadScene asked for, at the start of the next frame as the engine does.</summary>
        internal static void LoadPending()
        {
            if (s_Pending == null) return;
            string name = s_Pending;
            s_Pending = null;
            foreach (int handle in s_Names.Keys.ToArray()) Unload(handle);
            int newHandle = s_NextHandle++;
            s_Names[newHandle] = name;
            s_Active = newHandle;
            s_BuildingHandle = newHandle;
            Time.LevelLoaded();
            try { s_Builders[name](); }
            catch (Exception e) { Engine.Report(e); }
            if (sceneLoaded != null)
            {
                foreach (Delegate d in sceneLoaded.GetInvocationList())
                {
                    try { ((UnityAction<Scene, LoadSceneMode>)d)(new Scene(newHandle), LoadSceneMode.Single); }
                    catch (Exception e) { Engine.Report(e); }
                }
            }
        }

        internal static void ResetScenes()
        {
            s_Names.Clear();
            s_Pending = null;
            s_Active = 0;
            s_BuildingHandle = 0;
            sceneLoaded = null;
            sceneUnloaded = null;
        }
    }
}
