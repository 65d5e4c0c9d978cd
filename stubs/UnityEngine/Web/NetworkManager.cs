// Stand-in for UnityEngine.Networking.NetworkManager (the engine's old high-level networking manager): starts a host (a TCP server and a local client) or a client that connects over TCP.

namespace UnityEngine.Networking
{
    public class NetworkManager : MonoBehaviour
    {
        static NetworkManager s_Singleton;

        [SerializeField] string m_NetworkAddress = "localhost";
        [SerializeField] int m_NetworkPort = 7777;

        bool m_ServerActive;
        NetworkClient m_Client;

        public string networkAddress { get { return m_NetworkAddress; } set { m_NetworkAddress = value; } }
        public int networkPort { get { return m_NetworkPort; } set { m_NetworkPort = value; } }
        /// <summary>The client that StartHost or StartClient started.</summary>
        public NetworkClient client { get { return m_Client; } }

        void Awake()
        {
            InitializeSingleton();
        }

        /// <summary>A manager destroyed with its scene closes its server and client.</summary>
        void OnDestroy()
        {
            if (s_Singleton == this) Shutdown();
        }

        /// <summary>The first manager awoken is the one Shutdown stops; a later one is not used and its object is destroyed.</summary>
        void InitializeSingleton()
        {
            if (s_Singleton == this) return;
            if (s_Singleton != null)
            {
                Debug.Log("Multiple NetworkManagers detected in the scene. Only one NetworkManager can exist at a time. The duplicate NetworkManager will not be used.");
                Destroy(gameObject);
                return;
            }
            s_Singleton = this;
        }

        /// <summary>Starts a server on networkPort and a client connected to it in-process; returns that client, or null if the port can't be listened on.</summary>
        public NetworkClient StartHost()
        {
            InitializeSingleton();
            if (m_ServerActive)
            {
                Debug.LogError("NetworkManager: the server is already started.");
                return null;
            }
            if (!NetworkServer.Listen(m_NetworkPort)) return null;
            m_ServerActive = true;
            Debug.Log("NetworkManager: host started on port " + m_NetworkPort);
            m_Client = new NetworkClient();
            m_Client.ConnectLocalServer();
            return m_Client;
        }

        /// <summary>Starts a client that connects to networkAddress:networkPort; returns it.</summary>
        public NetworkClient StartClient()
        {
            InitializeSingleton();
            if (string.IsNullOrEmpty(m_NetworkAddress))
            {
                Debug.LogError("Must set the Network Address field in the manager");
                return null;
            }
            m_Client = new NetworkClient();
            m_Client.Connect(m_NetworkAddress, m_NetworkPort);
            return m_Client;
        }

        /// <summary>Stops the host or client of the manager in use and forgets that manager.</summary>
        public static void Shutdown()
        {
            if (s_Singleton == null) return;
            s_Singleton.Stop();
            s_Singleton = null;
        }

        void Stop()
        {
            if (m_ServerActive)
            {
                m_ServerActive = false;
                NetworkServer.Shutdown();
                Debug.Log("NetworkManager: server stopped.");
            }
            if (m_Client != null)
            {
                m_Client.Shutdown();
                m_Client = null;
            }
            ClientScene.Shutdown();
        }
    }
}
