/*
 * Starts the play scene, directly or after loading an experience first, depending on the
 * "Start"/"Autoplay" setting. When autoplay is "True", Start shows a loading background on the
 * TopMost layer, hides the GUI canvas and asks ExperienceManager to load the imported file.
 * OnVRXLoaded then restores the canvas and either initializes PlaySceneManager or, on failure,
 * turns autoplay off and returns to the welcome scene. Any other value initializes at once.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

public class PlaySceneHelper : MonoBehaviour
{
	private GameObject _loadingBackground;
	private Texture2D _loadingTexture;
	private GameObject _guiCanvas;

	private void InitPlaySceneManager()
	{
		// SetFile must come before Init, because Init picks the player type from the stored file.
		Singleton<PlaySceneManager>.Instance.SetFile(Singleton<ImportManager>.Instance.VRMediaFile);
		Singleton<PlaySceneManager>.Instance.Init();
	}

	private void OnVRXLoaded(bool success, string path)
	{
		if (_loadingBackground != null)
		{
			_loadingBackground.SetActive(false);
			_loadingBackground = null;
		}
		if (_guiCanvas != null)
		{
			_guiCanvas.SetActive(true);
		}
		if (success)
		{
			InitPlaySceneManager();
		}
		else
		{
			string autoplaySetting = Singleton<SettingsManager>.Instance.GetSetting("Start", "Autoplay");
			if (autoplaySetting.Equals(bool.TrueString))
			{
				// Switching autoplay off means the next Start of this scene initializes directly
				// instead of loading again.
				Singleton<SettingsManager>.Instance.SetSetting("Start", "Autoplay", bool.FalseString, false);
			}
			LevelManager.LoadPlayerWelcomeScene();
		}
	}
	// Use this for initialization
	private void Start()
	{
		string autoplaySetting = Singleton<SettingsManager>.Instance.GetSetting("Start", "Autoplay");
		if (autoplaySetting.Equals(bool.TrueString))
		{
			_loadingBackground = Singleton<GUIHelper>.Instance.FindInactiveObject(gameObject, "LoadingBackground", false);
			if (_loadingBackground != null)
			{
				_loadingBackground.GetComponent<Renderer>().sortingLayerName = "TopMost";
				_loadingBackground.SetActive(true);
			}
			_guiCanvas = Singleton<GUIHelper>.Instance.FindInactiveObject(gameObject, "GUICanvas", false);
			if (_guiCanvas != null)
			{
				_guiCanvas.SetActive(false);
			}
			// Clearing the shared event first leaves OnVRXLoaded as the only callback for this
			// load.
			Singleton<ExperienceManager>.Instance.OnLoaded.RemoveAllListeners();
			Singleton<ExperienceManager>.Instance.OnLoaded.AddListener(OnVRXLoaded);
			Singleton<ExperienceManager>.Instance.StartLoadExperience(Singleton<ImportManager>.Instance.VRMediaFile.FullPath);
		}
		else
		{
			InitPlaySceneManager();
		}
	}

	// Update is called once per frame

	private void Update()
	{
	}

	private void OnDestroy()
	{
		//Destroy Playersceneinstance
		if (Singleton<PlaySceneManager>.IsInstanceAlive())
		{
			Singleton<PlaySceneManager>.Instance.Destroy();
		}
	}
}
