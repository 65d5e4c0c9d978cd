/*
 * Unity component that tells other hosts a presentation has started or stopped, using LiteNetLib.
 * Awake prepares one reusable server message named after this machine with a fresh GUID. It also
 * starts a NetManager on a system-chosen port with the connection key PresentationListener
 * expects. Each send stamps that message, serializes it to UTF-8 JSON, connects to the target on
 * port 18218, sends reliably and disconnects. The ToAll methods repeat this for every address in
 * the first IdMulticastListener's ServerList.
 */
using System;
using System.Net;
using UnityEngine;
using LiteNetLib;
using LiteNetLib.Utils;
using AssemblyCSharp;


public class PresentationNotifier : MonoBehaviour, INetEventListener
{
    #region Private fields 
    private NetManager _sender;
    private SecondScreenServerMessage _presentationNotificationMessage;
    #endregion
    #region Interface implementation
    void INetEventListener.OnNetworkError(NetEndPoint endPoint, int socketErrorCode)
    {
    }

    void INetEventListener.OnNetworkLatencyUpdate(NetPeer peer, int latency)
    {
    }

    void INetEventListener.OnNetworkReceive(NetPeer peer, NetDataReader reader)
    {
    }

    void INetEventListener.OnNetworkReceiveUnconnected(NetEndPoint remoteEndPoint, NetDataReader reader, UnconnectedMessageType messageType)
    {
    }

    void INetEventListener.OnPeerConnected(NetPeer peer)
    {
        Debug.Log("connected to remote peer " + peer.EndPoint.EndPoint.Address.ToString());
    }

    void INetEventListener.OnPeerDisconnected(NetPeer peer, DisconnectInfo disconnectInfo)
    {
        
    }
    #endregion
    #region unity event handling
    // Use this for initialization
    void Awake ()
    {
        // This one object is reused by every send, and each call overwrites its type, timestamp
        // and PresInfo before serializing.
        _presentationNotificationMessage = new SecondScreenServerMessage();
        _presentationNotificationMessage.ServerID = Environment.MachineName;
        _presentationNotificationMessage.MessageType = SecondScreenServerMessageType.StartPresentation;
        _presentationNotificationMessage.ServerGuid = System.Guid.NewGuid();
        // 50 is the connection limit, and the key must equal the listener's for the connection to
        // be accepted.
        _sender = new NetManager(this, 50, "05141BA2-23C6-4363-B56E-7FE46DAE4761");
        // With UnsyncedEvents the callbacks fire on LiteNetLib's own thread, so nothing here needs
        // to poll.
        _sender.UnsyncedEvents = true;
        _sender.Start();
    }

    public void SendPresentationStartMessageToAll(PresentationInfo presenterInfo)
    {
        // Uses the first IdMulticastListener found; with none in the scene, nothing is sent.
        IdMulticastListener[] listeners = FindObjectsOfType<IdMulticastListener>();
        if (listeners != null && listeners.Length > 0)
        {
            BlockingDictionary<IPAddress, SecondScreenServerMessage> clientList = listeners[0].ServerList;
            // One connect, send and disconnect per address.
            foreach(IPAddress address in clientList.GetKeysArray())
            {
                SendPresentationStartMessage(address, presenterInfo);
            }
        }
    }

    public void SendPresentationStartMessage(IPAddress AttenderAddress, PresentationInfo PresenterInfo)
    {
        if(_sender != null)
        {
            _presentationNotificationMessage.MessageType = SecondScreenServerMessageType.StartPresentation;
            // tst is in Windows file-time units of 100 nanoseconds, not Unix time.
            _presentationNotificationMessage.MessageTimestamp = DateTime.UtcNow.ToFileTimeUtc();
            _presentationNotificationMessage.PresInfo = PresenterInfo;
            string messageText = SecondScreenServerMessageSerializer.SerializeSecondScreenServerMessage(_presentationNotificationMessage);
    
            byte[] messageData = System.Text.Encoding.UTF8.GetBytes(messageText);
            // Port 18218 matches the one PresentationListener binds in its Awake.
            NetPeer peer = _sender.Connect(AttenderAddress.ToString(), 18218);
            if(peer != null)
            {
                // ReliableOrdered has LiteNetLib resend until the packet is acknowledged. Flush
                // pushes the queued packet out before the peer is disconnected right after.
                peer.Send(messageData, SendOptions.ReliableOrdered);
                peer.Flush();
                _sender.DisconnectPeer(peer);
            }
           

        }
    }

    public void SendPresentationStopMessageToAll(PresentationInfo presenterInfo)
    {
        IdMulticastListener[] listeners = FindObjectsOfType<IdMulticastListener>();
        if (listeners != null && listeners.Length > 0)
        {
            BlockingDictionary<IPAddress, SecondScreenServerMessage> clientList = listeners[0].ServerList;
            foreach (IPAddress address in clientList.GetKeysArray())
            {
                SendPresentationStopMessage(address, presenterInfo);
            }
        }
    }

    public void SendPresentationStopMessage(IPAddress AttenderAddress, PresentationInfo PresenterInfo)
    {
        if(_sender != null)
        {
            // Same steps as the start message except for the type, which makes the listener raise
            // StopPresentationEvent instead.
            _presentationNotificationMessage.MessageType = SecondScreenServerMessageType.StopPresentation;
            _presentationNotificationMessage.MessageTimestamp = DateTime.UtcNow.ToFileTimeUtc();
            _presentationNotificationMessage.PresInfo = PresenterInfo;
            string messageText = SecondScreenServerMessageSerializer.SerializeSecondScreenServerMessage(_presentationNotificationMessage);
            byte[] messageData = System.Text.Encoding.UTF8.GetBytes(messageText);
            NetPeer peer = _sender.Connect(AttenderAddress.ToString(), 18218);
            if (peer != null)
            {
                peer.Send(messageData, SendOptions.ReliableOrdered);
                peer.Flush();
                _sender.DisconnectPeer(peer);
            }
        }
    }

    // Use this for initialization
    void Start ()
    {
		
	}
	
	// Update is called once per frame
	void Update ()
    {
		
	}
    #endregion
}
