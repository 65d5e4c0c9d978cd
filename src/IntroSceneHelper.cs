using UnityEngine;

/// <summary>Class responsible for loading the Welcome Scene.</summary>
public class IntroSceneHelper : MonoBehaviour
{
    // Start is called before the first frame update
    private void Start()
    {
        // Runs once when the component starts, so the welcome scene opens as soon as this object
        // becomes active.
        LevelManager.LoadPlayerWelcomeScene(); // Load welcome scene
    }

    // Update is called once per frame
    private void Update()
    {
    }

    private void OnDestroy()
    {
    }
}
