// Stand-in for UnityEngine.Networking NetworkClient, NetworkConnection, NetworkMessage, MsgType and ClientScene (the engine's old high-level networking client): connects to a server over TCP and hands its messages to the registered handlers on the main thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine.Networking
{
    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    /// <summary>A message handed to a handler registered with NetworkClient.RegisterHandler.</summary>
    public class NetworkMessage
    {
        internal readonly short msgType;
        internal readonly NetworkConnection conn;
        readonly byte[] m_Payload;

        internal NetworkMessage(short type, NetworkConnection connection, byte[] payload)
        {
            msgType = type;
            conn = connection;
            m_Payload = payload ?? new byte[0];
        }

        /// <summary>Reads the message's payload as a TMsg.</summary>
        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            TMsg msg = new TMsg();
            using (BinaryReader reader = new BinaryReader(new MemoryStream(m_Payload)))
                msg.Deserialize(reader);
            return msg;
        }

        internal static byte[] Pack(MessageBase msg)
        {
            MemoryStream stream = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(stream))
                msg.Serialize(writer);
            return stream.ToArray();
        }
    }

    /// <summary>
    /// A connection between a client and a server: a TCP socket that carries messages, each its
    /// id (2 bytes), its payload's length (4 bytes) and the payload.
    /// </summary>
    public class NetworkConnection
    {
        internal string m_Address;
        internal bool m_IsReady;

        readonly object m_Lock = new object();
        TcpClient m_Socket;
        NetworkStream m_Stream;
        bool m_Closed;

        internal NetworkConnection(string address)
        {
            m_Address = address;
        }

        /// <summary>A connection the server accepted.</summary>
        internal NetworkConnection(TcpClient socket)
            : this("client")
        {
            Attach(socket);
        }

        /// <summary>Connects to the server; blocks, so it runs on a socket thread.</summary>
        internal void Open(string host, int port)
        {
            TcpClient socket = new TcpClient();
            socket.Connect(host, port);
            Attach(socket);
        }

        void Attach(TcpClient socket)
        {
            socket.NoDelay = true;
            lock (m_Lock)
            {
                if (m_Closed)
                {
                    socket.Close();
                    throw new ObjectDisposedException(m_Address);
                }
                m_Socket = socket;
                m_Stream = socket.GetStream();
            }
        }

        /// <summary>Writes one message; false when the connection has ended.</summary>
        internal bool Send(short msgType, byte[] payload)
        {
            byte[] frame = new byte[6 + payload.Length];
            BitConverter.GetBytes(msgType).CopyTo(frame, 0);
            BitConverter.GetBytes(payload.Length).CopyTo(frame, 2);
            payload.CopyTo(frame, 6);
            try
            {
                lock (m_Lock)
                {
                    if (m_Stream == null) return false;
                    m_Stream.Write(frame, 0, frame.Length);
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }

        /// <summary>Reads the next message; null when the other side has closed the connection. Blocks, so it runs on a socket thread.</summary>
        internal NetworkMessage Read()
        {
            byte[] header = ReadExactly(6);
            if (header == null) return null;
            byte[] payload = ReadExactly(BitConverter.ToInt32(header, 2));
            if (payload == null) return null;
            return new NetworkMessage(BitConverter.ToInt16(header, 0), this, payload);
        }

        byte[] ReadExactly(int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0; read < count; )
            {
                int n = m_Stream.Read(buffer, read, count - read);
                if (n == 0) return null;
                read += n;
            }
            return buffer;
        }

        internal void Close()
        {
            lock (m_Lock)
            {
                m_Closed = true;
                if (m_Socket != null) m_Socket.Close();
                m_Socket = null;
                m_Stream = null;
            }
        }
    }

    /// <summary>The ids of the system messages.</summary>
    public class MsgType
    {
        /// <summary>Ids up to this one are internal and their handlers cannot be replaced.</summary>
        internal const short InternalHighest = 31;

        public const short Connect = 32;
        public const short Disconnect = 33;
        /// <summary>The highest id of the system's messages; a program's own ids come after it.</summary>
        public const short Highest = 47;
    }

    public class NetworkClient
    {
        static readonly List<NetworkClient> s_Clients = new List<NetworkClient>();

        readonly Dictionary<short, NetworkMessageDelegate> m_Handlers = new Dictionary<short, NetworkMessageDelegate>();
        readonly ConcurrentQueue<NetworkMessage> m_Received = new ConcurrentQueue<NetworkMessage>();
        NetworkConnection m_Connection;

        internal NetworkClient()
        {
            s_Clients.Add(this);
        }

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

        /// <summary>
        /// Begins connecting on a socket thread, which queues MsgType.Connect once connected, then
        /// the server's messages, and MsgType.Disconnect when the connection fails or ends.
        /// </summary>
        internal void Connect(string serverIp, int serverPort)
        {
            NetworkConnection connection = new NetworkConnection(serverIp + ":" + serverPort);
            m_Connection = connection;
            Thread thread = new Thread(() => Receive(connection, serverIp, serverPort));
            thread.IsBackground = true;
            thread.Name = "NetworkClient " + connection.m_Address;
            thread.Start();
        }

        void Receive(NetworkConnection connection, string serverIp, int serverPort)
        {
            try
            {
                connection.Open(serverIp, serverPort);
                m_Received.Enqueue(new NetworkMessage(MsgType.Connect, connection, null));
                NetworkMessage message;
                while ((message = connection.Read()) != null)
                    m_Received.Enqueue(message);
            }
            catch (Exception e)
            {
                // A refused or lost connection, a closed socket or a malformed message: the connection is over.
                Debug.Log("NetworkClient: connection to " + connection.m_Address + " ended: " + e.Message);
            }
            connection.Close();
            m_Received.Enqueue(new NetworkMessage(MsgType.Disconnect, connection, null));
        }

        /// <summary>Connects to the server of this process, as a host's own client does.</summary>
        internal void ConnectLocalServer()
        {
            m_Connection = new NetworkConnection("localServer");
        }

        /// <summary>
        /// Each frame after LateUpdate, on the main thread, as the engine's network update runs:
        /// hands each client's queued messages of its current connection to their handlers.
        /// </summary>
        internal static void UpdateClients()
        {
            foreach (NetworkClient client in s_Clients.ToArray()) client.Update();
        }

        void Update()
        {
            NetworkMessage message;
            while (m_Connection != null && m_Received.TryDequeue(out message))
            {
                NetworkMessageDelegate handler;
                if (message.conn != m_Connection || !m_Handlers.TryGetValue(message.msgType, out handler)) continue;
                try { handler(message); }
                catch (Exception e) { Engine.Report(e); }
            }
        }

        internal void Shutdown()
        {
            s_Clients.Remove(this);
            m_Handlers.Clear();
            if (m_Connection != null) m_Connection.Close();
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
