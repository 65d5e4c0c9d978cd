/*
 * On start, finds the VideoPlayer tagged "Intro_Player" and hooks
 * LevelManager.LoadNextSceneAfterIntro to its end-of-clip event, so the next scene loads when the
 * intro finishes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

public class IntroSceneManager : MonoBehaviour
{
    private VideoPlayer _introPlayer = null;

    private void FindIntroPlayer()
    {
        try
        {
            // If the tag is missing or the object has no VideoPlayer, a call in this chain throws
            // and the catch only logs it.
            _introPlayer = GameObject.FindGameObjectWithTag("Intro_Player").GetComponent<VideoPlayer>();
            _introPlayer.loopPointReached += LevelManager.LoadNextSceneAfterIntro;
        }
        catch
        {
            Debug.Log("No IntroPlayer found");
        }
    }

    // Use this for initialization
    void Start()
    {
        if (_introPlayer == null)
        {
            FindIntroPlayer();
        }
    }

    // Update is called once per frame
    void Update()
    {
    }
}
