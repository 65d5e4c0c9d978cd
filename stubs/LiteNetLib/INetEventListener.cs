// Stand-in for LiteNetLib's early event interface (INetEventListener, EventBasedNetListener, DisconnectInfo, UnconnectedMessageType).
using LiteNetLib.Utils;

namespace LiteNetLib
{
    /// <summary>
    /// Early listener: received data comes as a NetDataReader the callee reads; there is no
    /// connection-request callback, since the NetManager checks the connect key itself.
    /// </summary>
    public interface INetEventListener
    {
        void OnPeerConnected(NetPeer peer);
        void OnPeerDisconnected(NetPeer peer, DisconnectInfo disconnectInfo);
        void OnNetworkError(NetEndPoint endPoint, int socketErrorCode);
        void OnNetworkReceive(NetPeer peer, NetDataReader reader);
        void OnNetworkReceiveUnconnected(NetEndPoint remoteEndPoint, NetDataReader reader, UnconnectedMessageType messageType);
        void OnNetworkLatencyUpdate(NetPeer peer, int latency);
    }

    /// <summary>The callers only construct one and never hand it to a NetManager.</summary>
    public class EventBasedNetListener
    {
    }

    /// <summary>The callers never read it.</summary>
    public struct DisconnectInfo
    {
    }

    public enum UnconnectedMessageType
    {
        Default,
        DiscoveryRequest
    }
}
