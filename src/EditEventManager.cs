using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Entry points for UI events, wired to buttons, VR interaction and scene navigation.
/// </summary>
public class EditEventManager : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}


    /// <summary>
    /// Press on button
    /// </summary>
    public void OnSelectionComplete()
    {
        ExecuteClick();
    }

    /// <summary>
    /// Press on button
    /// </summary>
    public void OnVRInteractiveItemClicked()
    {
        ExecuteClick();
    }

    /// <summary>
    /// Executes the click.
    /// </summary>
    private void ExecuteClick()
    {
        // Handles the first matching component in order Button, Toggle, Dropdown, Scrollbar,
        // Slider. A gaze or VR click triggers the same action as a mouse click.
        Button button = gameObject.GetComponent<Button>();

        if (button != null)
        {
            button.onClick.Invoke();
        }
        else
        {
            Toggle toggle = gameObject.GetComponent<Toggle>();

            if (toggle != null)
            {
                // Only raises the event with the flipped value; toggle.isOn itself stays
                // unchanged.
                toggle.onValueChanged.Invoke(!toggle.isOn);
            }
            else
            {
                Dropdown dropdown = gameObject.GetComponent<Dropdown>();

                if( dropdown != null)
                {
                    dropdown.Show();
                }
                else
                {
                    Scrollbar scrollbar = gameObject.GetComponent<Scrollbar>();
                    if (scrollbar != null)
                    {
                        // A scrollbar jumps between its two ends, for example 0.3 goes to 1 and 1
                        // goes to 0.
                        if (scrollbar.value == 1.0f)
                        {
                            scrollbar.value = 0.0f;
                        }
                        else
                        {
                            scrollbar.value = 1.0f;
                        }
                    }

                    // Without a Slider, the click goes on to a Button in the children, so a
                    // scrollbar object that has a child button triggers both.
                    Slider slider = gameObject.GetComponent<Slider>();
                    if (slider == null)
                    {
                        // Always true here, because an own Button was already handled at the top.
                        if (button == null)
                        {
                            button = gameObject.GetComponentInChildren<Button>();
                        }

                        if (button != null)
                        {
                            button.onClick.Invoke();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns an empty string when the object or its Text is missing. GameObject.Find only finds
    /// active objects.
    /// </summary>
    public string GetTextFromGameObject(string gameObjectName)
    {
        string text = string.Empty;

        GameObject sceneRootChild = GameObject.Find(gameObjectName);
        if (sceneRootChild != null)
        {
            Text textComp = sceneRootChild.GetComponentInChildren<Text>();
            if (textComp != null)
            {
                text = textComp.text;
            }
        }

        return text;
    }

    /// <summary>
    /// Menus the listener go to previous scene.
    /// </summary>
    public void GoToPreviousScene()
    {
        LevelManager.GoToPreviousScene();
    }

    /// <summary>
    /// Loads the welcome scene.
    /// </summary>
    public void LoadWelcomeScene()
    {
        LevelManager.LoadWelcomeScene();
    }

    /// <summary>
    /// Starts the new project.
    /// </summary>
    public void StartNewProject()
    {
        // The experience is cleared before the scene loads, so the edit scene opens empty.
        Singleton<Experience>.Instance.Clear();
        LevelManager.LoadWorldEditScene();
    }

    /// <summary>
    /// Leaves the edit scene.
    /// </summary>
    public void LeaveEditScene()
    {
        LevelManager.LoadWorldEditScene();
    }

    /// <summary>
    /// Menus the listener load world edit scene.
    /// </summary>
    public void LoadWorldEditScene()
    {
        LevelManager.LoadWorldEditScene();
    }

    /// <summary>
    /// Loads the outro scene.
    /// </summary>
    public void LoadOutroScene()
    {
        LevelManager.LoadOutroScene();
    }

    /// <summary>
    /// Quits this instance.
    /// </summary>
    public void Quit()
    {
        Application.Quit();
    }

    /// <summary>
    /// Clears the active Experience
    /// </summary>
    public void ClearVRX()
    {
        Singleton<Experience>.Instance.Clear();
    }

    /// <summary>
    /// Adds a new Text enrichment to the input hub
    /// </summary>
    public void AddTextEnrichment()
    {
        Singleton<EditSceneManager>.Instance.AddTextInContainer();

    }

    /// <summary>
    /// Adds a new Picture enrichment to the input hub
    /// </summary>
    public void AddPictureEnrichment()
    {
        Singleton<EditSceneManager>.Instance.AddPictureInContainer();
    }

    /// <summary>
    /// Adds a new Audio enrichment to the input hub
    /// </summary>
    public void AddAudioEnrichment()
    {
        Singleton<EditSceneManager>.Instance.AddAudioInContainer();
    }

    /// <summary>
    /// Adds a new Video enrichment to the input hub
    /// </summary>
    public void AddVideoEnrichment()
    {
        Singleton<EditSceneManager>.Instance.AddVideoInContainer();
    }

}
