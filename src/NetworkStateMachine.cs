using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.UI;

/// <summary>
/// The live presentation's shared state on the network manager's object: the room the presenter
/// has opened, sent to the viewers to follow, and the icons that show the viewers' state.
/// </summary>
public class NetworkStateMachine : MonoBehaviour
{
    /// <summary>
    /// The message that carries the presenter's room id to the viewers.
    /// </summary>
    public const short OpenRoomMsgType = MsgType.Highest + 1;

    private string _roomId = string.Empty;

    /// <summary>
    /// The one in the scene; null while no live presentation runs.
    /// </summary>
    public static NetworkStateMachine GetNetworkStateMachine()
    {
        return FindObjectOfType<NetworkStateMachine>();
    }

    /// <summary>
    /// On a viewer the player has started the client right after activating this object, so by
    /// Start the client is there to receive the presenter's rooms.
    /// </summary>
    private void Start()
    {
        NetworkManager networkManager = GetComponent<NetworkManager>();
        if (networkManager != null && networkManager.client != null && Singleton<PlaySceneManager>.Instance.ActualNetworkingMode == PlaySceneManager.NetworkingMode.Client)
        {
            networkManager.client.RegisterHandler(OpenRoomMsgType, OnOpenRoom);
        }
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
        NetworkServer.SendToAll(OpenRoomMsgType, new StringMessage(_roomId));
    }

    /// <summary>
    /// A viewer opens the presenter's room through its own room change.
    /// </summary>
    private void OnOpenRoom(NetworkMessage netMsg)
    {
        Singleton<PlaySceneManager>.Instance.OpenRoom(netMsg.ReadMessage<StringMessage>().value);
    }
}
