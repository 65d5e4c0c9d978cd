/*
 * Unity component that waits for start and stop presentation messages over LiteNetLib and raises
 * matching UnityEvents. Awake starts a NetManager on port 18218 with the same connection key
 * PresentationNotifier uses, and FixedUpdate polls it so callbacks run on Unity's main thread.
 * Each received payload is decoded as UTF-8 JSON into a server message. Any message that parses is
 * kept with its sender's address, but only start and stop types raise an event. OnDestroy
 * disconnects the peers and stops the manager.
 */
using System;
using System.Net;
using UnityEngine;
using LiteNetLib;
using LiteNetLib.Utils;
using AssemblyCSharp;
using UnityEngine.Events;

public class PresentationListener : MonoBehaviour, INetEventListener
{
    #region Private fields
    private NetManager _listener;
    private IPAddress _presenterIP;
    private SecondScreenServerMessage _presenterMessage;
    #endregion

    #region Public fiels
    /// <summary>
    /// Raised from FixedUpdate's polling, so their listeners run on the main thread. Both are set
    /// to null in OnDestroy.
    /// </summary>
    public UnityEvent StartPresentationEvent = new UnityEvent();
    public UnityEvent StopPresentationEvent = new UnityEvent();
    #endregion
    #region Public properties
    public IPAddress PresenterIP
    {
        get
        {
            return _presenterIP;
        }
    }

    public SecondScreenServerMessage PresenterMessage
    {
        get
        {
            return _presenterMessage;
        }
    }
    #endregion
    #region Interface implementation
    void INetEventListener.OnNetworkError(NetEndPoint endPoint, int socketErrorCode)
    {
        Debug.Log("Network error!");
    }

    void INetEventListener.OnNetworkLatencyUpdate(NetPeer peer, int latency)
    {
       
    }

    void INetEventListener.OnNetworkReceive(NetPeer peer, NetDataReader reader)
    {
        Debug.Log("received presentation contol message from " + peer.EndPoint.EndPoint.Address.ToString());
        // The buffer is sized to AvailableBytes, so the whole remaining payload is read in one
        // call.
        byte[] bytesMessage = new byte[reader.AvailableBytes];
        reader.GetBytes(bytesMessage, reader.AvailableBytes);
        if (bytesMessage != null)
        {
            string strMessage = System.Text.Encoding.UTF8.GetString(bytesMessage);
            if (!String.IsNullOrEmpty(strMessage))
            {
                SecondScreenServerMessage presenterMessage = SecondScreenServerMessageSerializer.DeSerializeSecondScreenServerMessage(strMessage);
                if (presenterMessage != null)
                {
                    // Stored before the switch, so PresenterMessage and PresenterIP also change
                    // for types that raise no event.
                    _presenterMessage = presenterMessage;
                    _presenterIP = peer.EndPoint.EndPoint.Address;
                    switch (presenterMessage.MessageType)
                    {
                        case SecondScreenServerMessageType.StartPresentation:
                            Debug.Log("start presentation message");
                            StartPresentationEvent.Invoke();
                            break;
                        case SecondScreenServerMessageType.StopPresentation:
                            Debug.Log("stop presentation messasge");
                            StopPresentationEvent.Invoke();
                            break;
                    }
                }
            }
        }
    }

    void INetEventListener.OnNetworkReceiveUnconnected(NetEndPoint remoteEndPoint, NetDataReader reader, UnconnectedMessageType messageType)
    {
        Debug.Log("???");
        
    }

    void INetEventListener.OnPeerConnected(NetPeer peer)
    {
        Debug.Log("connection from peer " + peer.EndPoint.EndPoint.ToString() + " accepted");
    }

    void INetEventListener.OnPeerDisconnected(NetPeer peer, DisconnectInfo disconnectInfo)
    {
        Debug.Log("disconnected from peer " + peer.EndPoint.EndPoint.ToString());
    }
    #endregion
    #region unity event handling

    private void FixedUpdate()
    {
        if(_listener != null)
            _listener.PollEvents();
    }
    private void Awake()
    {
        // The string is the connection key: only peers created with the same key, as
        // PresentationNotifier is, can connect.
        _listener = new NetManager(this, "05141BA2-23C6-4363-B56E-7FE46DAE4761");
        // 18218 is the port PresentationNotifier connects to.
        _listener.Start(18218);
    }

    // Use this for initialization
    void Start ()
    {
		
	}
	
	// Update is called once per frame
	void Update ()
    {
		
	}

    private void OnDestroy()
    {
        if (_listener != null)
        {
            Debug.Log("Destoy listener and peers.");
            //disconnect
            NetPeer[] peers = _listener.GetPeers();
            // Each peer is disconnected, and Flush sends any pending packets before Stop closes
            // the socket.
            for (var i = 0; i < peers.Length; ++i)
            {
                _listener.DisconnectPeer(peers[i]);
            }
            _listener.Flush();
            _listener.Stop();
            _listener = null;
        }
        StartPresentationEvent.RemoveAllListeners();
        // After this the event fields are null, so code that subscribes after destruction gets a
        // NullReferenceException.
        StartPresentationEvent = null;
        StopPresentationEvent.RemoveAllListeners();
        StopPresentationEvent = null;
    }


    #endregion
}
