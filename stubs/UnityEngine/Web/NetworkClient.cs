// Stand-in for UnityEngine.Networking NetworkClient, NetworkConnection, NetworkMessage, MsgType and ClientScene (the engine's old high-level networking client): keeps handlers and ready state, reaches no peer.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    /// <summary>A message handed to a handler registered with NetworkClient.RegisterHandler.</summary>
    public class NetworkMessage
    {
    }

    /// <summary>A connection between a client and a server.</summary>
    public class NetworkConnection
    {
        internal string m_Address;
        internal bool m_IsReady;

        internal NetworkConnection(string address)
        {
            m_Address = address;
        }
    }

    /// <summary>The ids of the system messages.</summary>
    public class MsgType
    {
        /// <summary>Ids up to this one are internal and their handlers cannot be replaced.</summary>
        internal const short InternalHighest = 31;

        public const short Connect = 32;
        public const short Disconnect = 33;
    }

    public class NetworkClient
    {
        readonly Dictionary<short, NetworkMessageDelegate> m_Handlers = new Dictionary<short, NetworkMessageDelegate>();
        NetworkConnection m_Connection;

        internal NetworkClient() { }

        /// <summary>The connection to the server, made when the client starts connecting.</summary>
        public NetworkConnection connection { get { return m_Connection; } }

        /// <summary>Sets the handler for a message id, replacing any earlier one.</summary>
        public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            if (handler == null)
            {
                Debug.LogError("RegisterHandler id:" + msgType + " handler is null");
                return;
            }
            if (msgType <= MsgType.InternalHighest)
            {
                Debug.LogError("RegisterHandler: Cannot replace system message handler " + msgType);
                return;
            }
            m_Handlers[msgType] = handler;
        }

        /// <summary>Begins connecting. No socket is opened, so the connection is never made and no message arrives.</summary>
        internal void Connect(string serverIp, int serverPort)
        {
            m_Connection = new NetworkConnection(serverIp + ":" + serverPort);
            Debug.Log("NetworkClient: connecting to " + serverIp + ":" + serverPort + " (the stand-in reaches no peer).");
        }

        /// <summary>Connects to the server of this process, as a host's own client does.</summary>
        internal void ConnectLocalServer()
        {
            m_Connection = new NetworkConnection("localServer");
        }

        internal void Shutdown()
        {
            m_Handlers.Clear();
            m_Connection = null;
        }
    }

    /// <summary>The client's side of the scene: whether it is ready and which local players it added.</summary>
    public class ClientScene
    {
        const int MaxLocalPlayers = 32;

        static bool s_IsReady;
        static NetworkConnection s_ReadyConnection;
        static readonly List<short> s_LocalPlayers = new List<short>();

        /// <summary>Marks the connection ready to receive the server's objects; only one can be.</summary>
        public static bool Ready(NetworkConnection conn)
        {
            if (s_IsReady)
            {
                Debug.LogError("A connection has already been set as ready. There can only be one.");
                return false;
            }
            if (conn == null)
            {
                Debug.LogError("Ready() called with invalid connection object: conn=null");
                return false;
            }
            conn.m_IsReady = true;
            s_ReadyConnection = conn;
            s_IsReady = true;
            return true;
        }

        /// <summary>Adds a local player on the ready connection.</summary>
        public static bool AddPlayer(short playerControllerId)
        {
            if (playerControllerId < 0)
            {
                Debug.LogError("ClientScene::AddPlayer: playerControllerId of " + playerControllerId + " is negative");
                return false;
            }
            if (playerControllerId > MaxLocalPlayers)
            {
                Debug.LogError("ClientScene::AddPlayer: playerControllerId of " + playerControllerId + " is too high, max is " + MaxLocalPlayers);
                return false;
            }
            if (s_ReadyConnection == null)
            {
                Debug.LogError("Must call AddPlayer() with a connection the first time to become ready.");
                return false;
            }
            if (s_LocalPlayers.Contains(playerControllerId))
            {
                Debug.LogError("ClientScene::AddPlayer: playerControllerId of " + playerControllerId + " already in use.");
                return false;
            }
            s_LocalPlayers.Add(playerControllerId);
            return true;
        }

        internal static void Shutdown()
        {
            if (s_ReadyConnection != null) s_ReadyConnection.m_IsReady = false;
            s_ReadyConnection = null;
            s_IsReady = false;
            s_LocalPlayers.Clear();
        }
    }
}
