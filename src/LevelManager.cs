/*
 * Switches scenes through one static method per scene name, each a thin wrapper over
 * SceneManager.LoadScene, plus one-step back navigation and quitting. Awake subscribes to
 * sceneLoaded, so each completed load moves the stored current name into _PreviousScene and
 * records the new one, and GoToPreviousScene reads that pair. History is recorded only after Awake
 * has run.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

public class LevelManager : Singleton<LevelManager>
{
    /// <summary>
    /// These are static, so the one-step history is shared by every LevelManager instance and is
    /// empty until a scene load has been observed.
    /// </summary>
    static private string _PreviousScene = string.Empty;
    static private string _CurrentScene = string.Empty;

	public LevelManager()
	{
	}

    public static string GetActualSceneName()
    {
        return SceneManager.GetActiveScene().name;
    }

    /// <summary>
    /// The VideoPlayer argument is ignored; it gives the method a signature that can be attached to
    /// a video player event.
    /// </summary>
    internal static void LoadNextSceneAfterIntro(VideoPlayer source)
    {
        SceneManager.LoadScene("Welcome");
    }

    internal static void LoadPhotoWizardScene()
    {
        SceneManager.LoadScene("PhotoWizard");
    }

    internal static void LoadWelcomeScene()
    {
        SceneManager.LoadScene("Welcome");
    }

    internal static void LoadIntroScene()
    {
        SceneManager.LoadScene("Intro");
    }

    internal static void LoadWorldEditScene()
    {
        SceneManager.LoadScene("WorldEdit");
    }


    internal static void LoadEditScene()
    {
        SceneManager.LoadScene("Edit");
    }

    internal static void LoadExportScene()
    {
        SceneManager.LoadScene("Export");
    }

    internal static void LoadOutroScene()
    {
        SceneManager.LoadScene("Outro");
    }

    internal static void LoadPlayerInitializeScene()
    {
        SceneManager.LoadScene("PlayerInitialize");
    }

    internal static void LoadPlayerIntroScene()
    {
        SceneManager.LoadScene("PlayerIntro");
    }

    internal static void LoadPlayerWelcomeScene()
    {
        SceneManager.LoadScene("PlayerWelcome");
    }

    internal static void LoadPlayerAccountingScene()
    {
        SceneManager.LoadScene("PlayerAccounting");
    }

    internal static void LoadPlayerPlayScene()
    {
        SceneManager.LoadScene("PlayerPlay");
    }

    internal static void LoadPlayerLiveInvitationScene()
    {
        SceneManager.LoadScene("PlayerLiveInvitation");
    }

    internal static void LoadPlayerOutroScene()
    {
        SceneManager.LoadScene("PlayerOutro");
    }

    /// <summary>
    /// Because each load shifts the history, calling this after going A to B loads A and then
    /// stores B as previous, so repeated calls bounce between the same two scenes. With no recorded
    /// previous scene it does nothing.
    /// </summary>
    internal static void GoToPreviousScene()
    {
        if (!string.IsNullOrEmpty(_PreviousScene))
        {
            SceneManager.LoadScene(_PreviousScene);
        }
    }

    internal static void QuitApplication()
    {
        Application.Quit();
    }

    void Awake()
    {
        SceneManager.sceneLoaded += SceneManager_sceneLoaded;

        // This keeps the device screen from dimming or locking while the app runs.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    /// <summary>
    /// Records the history only on a completed load; the order matters, since the old current name
    /// must be copied before it is overwritten.
    /// </summary>
    private void SceneManager_sceneLoaded(Scene scene, LoadSceneMode mode)
    {
        _PreviousScene = _CurrentScene;
        _CurrentScene = scene.name;
    }
}
