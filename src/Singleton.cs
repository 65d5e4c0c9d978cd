using UnityEngine;

/// <summary>
/// Base of the program's managers: one live component of type T. Instance finds it in the scene or,
/// when there is none, creates a GameObject named after the type with the component, kept over scene loads.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = (T)FindObjectOfType(typeof(T));
                if (_instance == null)
                {
                    GameObject singleton = new GameObject(typeof(T).Name);
                    _instance = singleton.AddComponent<T>();
                    DontDestroyOnLoad(singleton);
                }
            }
            return _instance;
        }
    }

    /// <summary>True while an instance lives, without creating one.</summary>
    public static bool IsInstanceAlive()
    {
        return _instance != null || FindObjectOfType(typeof(T)) != null;
    }
}
