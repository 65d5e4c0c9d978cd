/*
 * Lets the X key show or hide the scene's GUI object, re-fetching that object by the name "GUI"
 * after every scene load.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GUIToggler : MonoBehaviour
{
    [SerializeField] private GameObject _GUIObject;

    private void Awake()
    { 
        SceneManager.sceneLoaded += AddGUIObjects;
    }

    // Update is called once per frame
    void Update()
    {
        if(Input.GetKeyDown("x"))
        {
            ToggleGUI();
        }
    }

    private void AddGUIObjects(Scene arg0, LoadSceneMode arg1)
    {
        // GameObject.Find only returns active objects, so a hidden "GUI" object at load time
        // leaves the field null and the toggle does nothing.
        _GUIObject = GameObject.Find("GUI");
    }

    private void ToggleGUI()
    {
        if(_GUIObject != null)
        {
            var active = _GUIObject.activeSelf;
            if (!active)
            {
                _GUIObject.SetActive(true);
            }
            else if(active)
            {
                _GUIObject.SetActive(false);
            }
        }
    }



}
