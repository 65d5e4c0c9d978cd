// Stand-in for UnityEngine.Networking.NetworkServer (the engine's old high-level networking server): listens on a TCP port and sends messages to the clients that connected.
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine.Networking
{
    public class NetworkServer
    {
        static readonly object s_Lock = new object();
        static readonly List<NetworkConnection> s_Connections = new List<NetworkConnection>();
        static TcpListener s_Listener;

        /// <summary>Whether the server is listening.</summary>
        public static bool active { get { return s_Listener != null; } }

        /// <summary>Listens on the port on every interface; a socket thread accepts the clients.</summary>
        public static bool Listen(int serverPort)
        {
            if (s_Listener != null) return true;
            TcpListener listener = new TcpListener(IPAddress.Any, serverPort);
            try
            {
                listener.Start();
            }
            catch (SocketException e)
            {
                Debug.LogError("StartServer listen failed on port " + serverPort + ": " + e.Message);
                return false;
            }
            s_Listener = listener;
            Thread thread = new Thread(() => Accept(listener));
            thread.IsBackground = true;
            thread.Name = "NetworkServer " + serverPort;
            thread.Start();
            return true;
        }

        static void Accept(TcpListener listener)
        {
            while (true)
            {
                TcpClient socket;
                try
                {
                    socket = listener.AcceptTcpClient();
                }
                catch (System.Exception)
                {
                    // Stopping the listener ends the accept.
                    return;
                }
                lock (s_Lock)
                {
                    if (s_Listener != listener)
                    {
                        socket.Close();
                        return;
                    }
                    s_Connections.Add(new NetworkConnection(socket));
                }
            }
        }

        /// <summary>Sends the message to every connected client; a client whose connection has ended is dropped. False if any was.</summary>
        public static bool SendToAll(short msgType, MessageBase msg)
        {
            byte[] payload = NetworkMessage.Pack(msg);
            bool all = true;
            lock (s_Lock)
            {
                foreach (NetworkConnection connection in s_Connections.ToArray())
                {
                    if (connection.Send(msgType, payload)) continue;
                    connection.Close();
                    s_Connections.Remove(connection);
                    all = false;
                }
            }
            return all;
        }

        /// <summary>Stops listening and closes the clients' connections, which ends them on the clients' side.</summary>
        public static void Shutdown()
        {
            lock (s_Lock)
            {
                if (s_Listener != null) s_Listener.Stop();
                s_Listener = null;
                foreach (NetworkConnection connection in s_Connections) connection.Close();
                s_Connections.Clear();
            }
        }
    }
}
