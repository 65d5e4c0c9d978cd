using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The live presentation's shared state on the presenter's network object: the room the presenter
/// has opened, for the viewers to follow, and the icons that show the viewers' state.
/// </summary>
public class NetworkStateMachine : MonoBehaviour
{
    private string _roomId = string.Empty;

    /// <summary>
    /// The one in the scene; null while no live presentation runs.
    /// </summary>
    public static NetworkStateMachine GetNetworkStateMachine()
    {
        return FindObjectOfType<NetworkStateMachine>();
    }

    /// <summary>
    /// The viewers' icons go back to the default colour until each viewer reports again.
    /// </summary>
    public void ResetClientIconColors()
    {
        foreach (Image icon in GetComponentsInChildren<Image>(true))
        {
            icon.color = Colors.DefaultIconColor;
        }
    }

    public void OpenRoom(string roomId)
    {
        _roomId = roomId;
        Debug.Log("NetworkStateMachine: presenting room " + _roomId);
    }
}
